/*
 * Coroutine helpers that send GET requests through Unity's WWW, parse the JSON body with Json.NET
 * into the nested response classes and pass the result to an optional callback. The caller must
 * run each one with StartCoroutine. A request error, a parse exception or a null parse result
 * replaces the response with one whose success is false. A static helper turns a user id into a
 * fixed 8-character code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel;

using Quavarel.Newtonsoft.Json;
using UnityEngine;

public class SollenexAPITools
{
    public class UserInfoResponse
    {
        public bool success;
        public string username;
        public int user_id;
    }

    public class UserItemResponse
    {
        public bool success;
        public List<Item> items;
    }

    public class PrivateMessageResponse
    {
        public bool success;
        public string[] errors;
    }

    public class Item
    {
        public int id;
        public string identifier;
        public string name;
        /// <summary>
        /// Nullable, so a field that is missing or null in the JSON stays null.
        /// </summary>
        public int? remaining_uses;
    }

    /// <summary>
    /// The username is escaped, so characters such as spaces or "&amp;" cannot break the query
    /// string. The callback runs only after the request has finished.
    /// </summary>
    public IEnumerator GetUserInfo(string username, Action<UserInfoResponse> callback)
    {
        string safeUsername = Uri.EscapeDataString(username);
        var request = new WWW($"https://api.sollenex.com/api/user_info.json?username={safeUsername}");
        yield return request;

        var result = request.text;
        UserInfoResponse response = null;
        try
        {
            response = JsonConvert.DeserializeObject<UserInfoResponse>(result);
        }
        catch
        {
            KoLogger.LogError("Network", "Unable to deserialize the response");
            response = new UserInfoResponse { success = false };
        }

        // The error check comes after the parse, so a body that parses fine is still replaced when
        // the request reported an error.
        if (!string.IsNullOrEmpty(request.error) || response == null)
        {
            response = new UserInfoResponse { success = false };
        }

        // A failed request, an empty body or a failed parse yields a failure response. Any other
        // JSON that parses is passed on as it is.
        callback?.Invoke(response);
    }

    /// <summary>
    /// Failure responses carry an empty items list, but a body that parses without an items field
    /// leaves items null.
    /// </summary>
    public IEnumerator GetUserItems(int userID, Action<UserItemResponse> callback)
    {
        var request = new WWW($"https://api.sollenex.com/api/user_items.json?api_key=YOUR_SOLLENEX_API_KEY&user_id={userID}");
        yield return request;

        var result = request.text;
        UserItemResponse response = null;
        try
        {
            response = JsonConvert.DeserializeObject<UserItemResponse>(result);
        }
        catch
        {
            KoLogger.LogError("Network", "Unable to deserialize the response");
            response = new UserItemResponse { success = false, items = new List<Item>() };
        }

        if (!string.IsNullOrEmpty(request.error) || response == null)
        {
            response = new UserItemResponse { success = false, items = new List<Item>() };
        }

        callback?.Invoke(response);
    }

    /// <summary>
    /// Both the username and the content are escaped. The error text is the parse failure message,
    /// the request error, or "Empty response" when the body parsed to null without a request error.
    /// </summary>
    public IEnumerator SendPrivateMessageToUsername(string username, string content, Action<PrivateMessageResponse> callback)
    {
        string safeUsername = Uri.EscapeDataString(username);
        string safeContent = Uri.EscapeDataString(content);
        var request = new WWW($"https://www.sollenex.com/api/private_message?api_key=YOUR_SOLLENEX_API_KEY&username={safeUsername}&content={safeContent}");
        yield return request;

        var result = request.text;
        PrivateMessageResponse response = null;
        try
        {
            response = JsonConvert.DeserializeObject<PrivateMessageResponse>(result);
        }
        catch
        {
            KoLogger.LogError("Network", "Unable to deserialize the response");
            response = new PrivateMessageResponse { success = false, errors = new[] { "Unable to deserialize the response" } };
        }

        if (!string.IsNullOrEmpty(request.error) || response == null)
        {
            response = new PrivateMessageResponse { success = false, errors = new[] { string.IsNullOrEmpty(request.error) ? "Empty response" : request.error } };
        }

        callback?.Invoke(response);
    }

    /// <summary>
    /// Each character comes from rand.Next(alphabet.Length), an index from 0 up to one less than
    /// the alphabet length. The same seed repeats the same sequence within a given System.Random
    /// implementation, so an id keeps its code there, though different ids can share a code.
    /// </summary>
    public static string UserIDToUUID(int userID)
    {
        const string alphabet = "ABCDEFGHKMNPTSWXYZ3456789";
        string uuid = null;

        // The hashed user id seeds a generator that picks
        // 8 characters from the alphabet.
        uint uintUUID = HashedString.StringToUInt(userID.ToString());

        // The cast reinterprets the unsigned hash as an int seed, which can be negative.
        System.Random rand = new System.Random((int)uintUUID);
        var chars = new char[8];
        for (int i = 0; i < chars.Length; i++)
        {
            chars[i] = alphabet[rand.Next(alphabet.Length)];
        }

        uuid = new string(chars);
        return uuid;
    }
}
