using System;
using System.Collections.Generic;

[Serializable]
public class ChatMessageGroupModel
{
    public List<ChatMessageModel> list_message = new List<ChatMessageModel>();
}
