/*
 * Posts the receipt text from the input field, wrapped as a JSON object under "receipt-data", to
 * either the sandbox or the production receipt-verification endpoint, and shows the trimmed raw
 * JSON reply. The request and the read run synchronously on the calling thread, so the caller
 * waits for the server. Any exception leaves the output text as it was.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Quavarel;
using Quavarel.Newtonsoft.Json;
using Quavarel.Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ValidateIOSReceipt : KoBaseMonoBehaviour
{
    public const string PROD_ITUNES_SERVER = "https://buy.itunes.apple.com/verifyReceipt";
    public const string DEV_ITUNES_SERVER = "https://sandbox.itunes.apple.com/verifyReceipt";
    [SerializeField]
    protected InputField receiptInput;
    [SerializeField]
    protected Text receiptOutput;

    public void TestReceipt(bool sandbox)
    {
        string receiptData = receiptInput.text;

        try
        {
            var dataObj = new JObject(
                                              new JProperty("receipt-data", receiptData));

            var request = dataObj.ToString();

            var bytes = System.Text.Encoding.UTF8.GetBytes(request);

            // sandbox true selects the test endpoint, and false selects production.
            WebRequest webRequest = WebRequest.Create(sandbox ? DEV_ITUNES_SERVER : PROD_ITUNES_SERVER);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";

            // The length is the UTF-8 byte count rather than the character count, so it matches
            // the bytes written even for non-ASCII text.
            webRequest.ContentLength = bytes.Length;
            using (var stream = webRequest.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
            }

            WebResponse response = webRequest.GetResponse();
            string responseJSONString = string.Empty;
            using (var sr = new StreamReader(response.GetResponseStream()))
            {
                // The whole reply is read and trimmed and then shown unparsed.
                responseJSONString = sr.ReadToEnd().Trim();
            }

            receiptOutput.text = responseJSONString;
        }
        catch (Exception)
        {
        }
    }
}
