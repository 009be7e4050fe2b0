/*
 * Sends analytics events and high scores to a remote service as fire-and-forget HTTP GET requests.
 * Each public submit call starts a coroutine that builds a query string from an MD5 record ID,
 * URI-escaped fields and a per-device session GUID. The coroutine waits for the request to finish
 * and then disposes it without reading the response. The GUID is created once, stored in
 * PlayerPrefs and cached in memory, so it persists across runs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Empty means not loaded yet; GetDeviceIdentiferGUID fills it on first use.
    /// </summary>
    private string cachedGuid = "";

    public static AnalyticsManager instance;

    public void Awake()
    {
        instance = this;
    }

    public void Update()
    {
    }

    public void OnDestroy()
    {
    }

    public void SubmitData(string varKey, string value)
    {
        StartCoroutine(PostData(varKey, value));
    }

    private IEnumerator PostData(string varKey, string value)
    {
        // Key and value are joined with no separator before hashing, so ("ab","c") and ("a","bc")
        // give the same record ID.
        var hashValue = MD5Hash(varKey + value);
        string postString = "?recordID=" + hashValue + "&varKey=" + Uri.EscapeDataString(varKey ?? "") + "&value=" + Uri.EscapeDataString(value ?? "") + "&session=" + GetDeviceIdentiferGUID();
        UnityWebRequest www = UnityWebRequest.Get("https://analytics.example/analytics/analytics.php" + postString);
        yield return www.SendWebRequest();
        www.Dispose();
    }

    public void PostScore(int score, string initials)
    {
        StartCoroutine(PostScoreCoroutine(score, initials));
    }

    private IEnumerator PostScoreCoroutine(int score, string initials)
    {
        // Score, initials and a fixed suffix are hashed together; the session GUID is not part of
        // the hash.
        var hashValue = MD5Hash(score.ToString() + initials + "SCORE_SALT_PLACEHOLDER");
        string postString = "?recordID=" + hashValue + "&score=" + score.ToString() + "&initials=" + Uri.EscapeDataString(initials ?? "") + "&session=" + GetDeviceIdentiferGUID();
        UnityWebRequest www = UnityWebRequest.Get("https://analytics.example/analytics/highscore.php" + postString);
        yield return www.SendWebRequest();
        www.Dispose();
    }

    public static string MD5Hash(string input)
    {
        StringBuilder hash = new StringBuilder();
        MD5CryptoServiceProvider md5provider = new MD5CryptoServiceProvider();
        byte[] bytes = md5provider.ComputeHash(new UTF8Encoding().GetBytes(input));
        // Each of the 16 digest bytes becomes two lowercase hex digits, giving a 32-character
        // string.
        for (int i = 0; i < bytes.Length; i++)
        {
            hash.Append(bytes[i].ToString("x2"));
        }
        return hash.ToString();
    }

    public static string GetLocalIPAddress()
    {
        var host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (var ip in host.AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                return ip.ToString();
            }
        }
        throw new System.Exception("No network adapters with an IPv4 address in the system!");
    }

    private string GetDeviceIdentiferGUID()
    {
        // The first check tries PlayerPrefs. The second creates and stores a new GUID only if
        // PlayerPrefs held none, so later runs reuse it.
        if (cachedGuid == "")
        {
            cachedGuid = PlayerPrefs.GetString("DeviceGuid", "");
        }

        if (cachedGuid == "")
        {
            cachedGuid = System.Guid.NewGuid().ToString();
            PlayerPrefs.SetString("DeviceGuid", cachedGuid);
        }
        return cachedGuid;
    }
}
