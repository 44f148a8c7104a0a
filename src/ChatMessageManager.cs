using UnityEngine;

/// <summary>
/// Keeps each character's chat history in PlayerPrefs as JSON, in groups of GROUP_SIZE messages in
/// time order: one key per group (PREFIX + charId + "_" + index, 0 the oldest) and a group count
/// per character.
/// </summary>
public class ChatMessageManager
{
    private static ChatMessageManager s_Instance;

    private readonly int GROUP_SIZE = 10;
    private readonly string PLAYER_PREFS_CHAT_MESSAGE_GROUP = "PLAYER_PREFS_CHAT_MESSAGE_GROUP";
    private readonly string PLAYER_PREFS_CHAT_MESSAGE_GROUP_COUNT = "PLAYER_PREFS_CHAT_MESSAGE_GROUP_COUNT";

    private string m_CharId;

    private int m_FetchedGroupIndex = -1;

    private ChatMessageManager()
    {
    }

    public static ChatMessageManager getInstance()
    {
        if (s_Instance == null)
        {
            s_Instance = new ChatMessageManager();
        }
        return s_Instance;
    }

    /// <summary>
    /// Remembers the character and gives its newest group; an empty group when there is no history.
    /// </summary>
    public ChatMessageGroupModel initFetching(string charId)
    {
        m_CharId = charId;
        m_FetchedGroupIndex = getGroupCount() - 1;

        ChatMessageGroupModel messageGroup = loadGroup(m_FetchedGroupIndex);
        if (messageGroup == null)
        {
            messageGroup = new ChatMessageGroupModel();
        }
        return messageGroup;
    }

    /// <summary>
    /// The group before the last one fetched, null when none is left.
    /// </summary>
    public ChatMessageGroupModel fetchOlderMessageGroup()
    {
        if (m_FetchedGroupIndex <= 0)
        {
            return null;
        }
        m_FetchedGroupIndex--;
        return loadGroup(m_FetchedGroupIndex);
    }

    /// <summary>
    /// Appends to the history of the character being fetched. saveNow also writes PlayerPrefs to
    /// disk at once.
    /// </summary>
    public void addMessage(ChatMessageModel message, bool saveNow)
    {
        if (m_CharId == null)
        {
            return;
        }

        int groupCount = getGroupCount();
        ChatMessageGroupModel messageGroup = loadGroup(groupCount - 1);
        if (messageGroup == null || messageGroup.list_message.Count >= GROUP_SIZE)
        {
            messageGroup = new ChatMessageGroupModel();
            groupCount++;
        }
        messageGroup.list_message.Add(message);

        DBManager.setValue(PLAYER_PREFS_CHAT_MESSAGE_GROUP + m_CharId + "_" + (groupCount - 1), JsonUtility.ToJson(messageGroup));
        DBManager.setValue(PLAYER_PREFS_CHAT_MESSAGE_GROUP_COUNT + m_CharId, groupCount);
        if (saveNow)
        {
            PlayerPrefs.Save();
        }
    }

    private int getGroupCount()
    {
        return DBManager.getIntValue(PLAYER_PREFS_CHAT_MESSAGE_GROUP_COUNT + m_CharId);
    }

    private ChatMessageGroupModel loadGroup(int index)
    {
        if (index < 0)
        {
            return null;
        }
        return JsonUtility.FromJson<ChatMessageGroupModel>(DBManager.getStringValue(PLAYER_PREFS_CHAT_MESSAGE_GROUP + m_CharId + "_" + index));
    }
}
