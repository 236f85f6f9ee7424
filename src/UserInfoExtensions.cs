/*
 * Swaps double quotes and braces in a username for substitute characters, and swaps them back. The
 * round trip is exact only when the name held none of the three substitutes.
 */
using System;
using UnityEngine;
using com.absolute.data;

public static class UserInfoExtensions {
    public static string toSafeUsernameString(this string username) {
        return username.Replace('\"', '©').Replace('{', '\u0099').Replace('}', '®');
    }

    public static string fromSafeUsernameString(this string username) {
        return username.Replace('©', '\"').Replace('\u0099', '{').Replace('®', '}');
    }
}
