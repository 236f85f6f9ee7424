/*
 * Common fields of a server reply: success flag, code, error and message.
 */
using System;

[Serializable]
public class MessageResponse
{
    public bool success;
    public string code = string.Empty;
    public string error = string.Empty;
    public string message = string.Empty;
}
