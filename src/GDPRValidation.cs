using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;

// https://developers.google.com/admob/unity/eu-consent#create_and_edit_your_form_in
public static class GDPRValidation{


	private static string baseUrl = "https://adservice.google.com/getconfig/pubvendors";

#if UNITY_IOS
        private static string platform = "ios";
#else
	private static string platform = "android";
#endif

	static System.Collections.IEnumerator AdMobGDPRRequest(string publisherId, Action<bool,string> _callback){
		string adMobFullUrl = baseUrl + "?es=2&plat=" + platform + "&v=1.0.5&pubs=" + publisherId;

		UnityWebRequest uwr = UnityWebRequest.Get (adMobFullUrl);
		uwr.timeout = 30;

		yield return uwr.SendWebRequest ();

		bool inEea = false;
		string error = null;
		try {
			if (uwr.isNetworkError || uwr.isHttpError) {
				Debug.Log ("GDPR Error While Sending: " + uwr.error);
				error = uwr.error;
			} else {
				Debug.Log ("GDPR Received: " + uwr.downloadHandler.text);

				GDPRResponse plr = JsonUtility.FromJson<GDPRResponse> (uwr.downloadHandler.text);
				inEea = plr.is_request_in_eea_or_unknown;
			}
		} catch (Exception e){
			error = e.Message;
		} finally {
			uwr.Dispose ();
		}
		_callback (inEea, error);
	}

	public static void GSPRStatusCheck(MonoBehaviour monoBehavior, string publisherId, Action<bool,string> _callback){
		monoBehavior.StartCoroutine (AdMobGDPRRequest (publisherId, _callback));
	}
}

[Serializable]
public class GDPRResponse
{
	public bool is_request_in_eea_or_unknown;
}
