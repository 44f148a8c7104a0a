/*
 * Serializable chat message: its text, whether it is the user's own and its kind, plus a call id
 * and avatar that only the five-argument constructor sets.
 */
using System;

[Serializable]
public class ChatMessageModel
{
    public enum ChatMessageTypeEnum
    {
        TEXT,
        IMAGE,
        URL,
        CALL
    }

    public string message;
    public bool is_mychat;
    public ChatMessageTypeEnum type;

    // Call
    public string charTelId;
    public string avatar;

    /// <summary>
    /// Leaves every field at its default: null strings, false and TEXT.
    /// </summary>
    public ChatMessageModel()
    {
    }

    public ChatMessageModel(string message, bool is_mychat, ChatMessageTypeEnum type)
    {
        this.message = message;
        this.is_mychat = is_mychat;
        this.type = type;
    }

    /// <summary>
    /// A call: the voice url is kept as the message.
    /// </summary>
    public ChatMessageModel(string charTelId, string avatar, string message, bool is_mychat, ChatMessageTypeEnum type)
    {
        this.charTelId = charTelId;
        this.avatar = avatar;
        this.message = message;
        this.is_mychat = is_mychat;
        this.type = type;
    }
}
