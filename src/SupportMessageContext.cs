/*
 * Serializable support message carrying an id, name, email and message text. It also has a public
 * isUnity flag, which both its initializer and the constructor set to true.
 */
using System;
using UnityEngine;

[Serializable]
public class SupportMessageContext {
    [SerializeField] private string id;
    [SerializeField] private string name;
    [SerializeField] private string email;
    [SerializeField] private string msg;

    public bool isUnity = true;

    public SupportMessageContext(string Id, string Name, string Email, string Msg) {
        id = Id;
        name = Name;
        email = Email;
        msg = Msg;
        isUnity = true;
    }
}
