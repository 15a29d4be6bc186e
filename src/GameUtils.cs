using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public static class GameUtils {
	public static float referenceFPS = 60f;
	const string DESTROYED_NAME_SUFFIX = "!Old";

	public static string ClearNewlines(string s){
		return s.Replace(Environment.NewLine, " ");
	}

	public static void SetCurrentSceneDirty() {
		#if UNITY_EDITOR
		UnityEditor.EditorApplication.MarkSceneDirty();
		#endif
	}

	public static bool isEditorLeftShift {
		get { return isEditorKey (KeyCode.LeftShift) || DebugPanel.SkipPressed; }
	}
	public static bool isEditorLeftControl {
        get { return isEditorKey (KeyCode.LeftControl); }
	}

	public static bool isEditorKey(KeyCode kc) {
		return Application.isEditor && Input.GetKey (kc);
	}

    public static Transform FindDeepChild(Transform t, string name){
        if (name == string.Empty){
			return null;
		}
        if (t.name == name){
			return t;
		}	
		foreach (Transform child in t){
			Transform found = FindDeepChild(child, name);
			if (found != null){
				return found;
			}
		}
		return null;
	}
	public static GameObject FindDeepChild(GameObject o, string name){
		Transform res = FindDeepChild (o.transform, name);
		if (res == null){
			return null;
		}
		return res.gameObject;
	}
	
    public static Transform FindDeepChildWithTag(Transform t, string tag){	
        if (tag == string.Empty){ 
            return null;
        }  
        if (t.tag == tag){  
            return t;
        }   
        foreach (Transform child in t){ 
            Transform found = FindDeepChildWithTag(child, tag); 
            if (found != null){ 
                return found;      
            }   
        }   
        return null;
    }
    public static List<Transform> FindDeepChildrenWithTag(Transform t, string tag){    
        List<Transform> res = new List<Transform>();
        if (tag == string.Empty){ 
            return res;
        }
        FindDeepChildrenWithTagRec(res, t, tag);
        return res;
    }
    private static void FindDeepChildrenWithTagRec(List<Transform> res, Transform t, string tag){
        if (tag == "*" || t.tag == tag){
            res.Add (t);
        }
        foreach (Transform child in t){
            FindDeepChildrenWithTagRec(res, child, tag); 
        }
    }
    public static List<Transform> FindDeepChildren(Transform t, string name){
        List<Transform> res = new List<Transform>();
        if (name == string.Empty){
            return res;
        }
        FindDeepChildrenRec(res, t, name);
        return res;
    }
    private static void FindDeepChildrenRec(List<Transform> res, Transform t, string name){
        if (t.name == name){
            res.Add (t);
        }
        foreach (Transform child in t){
            FindDeepChildrenRec(res, child, name); 
        }
    }
	
	public static List<T> FindDeepChildren<T>(Transform t){
		List<T> res = new List<T>();
		FindDeepChildrenRec(res, t);
		return res;
	}
	private static void FindDeepChildrenRec<T>(List<T> res, Transform t){
		T comp = t.GetComponent<T>();
		if (comp != null){
			res.Add (comp);
		}
		
		foreach (Transform child in t){
			FindDeepChildrenRec(res, child); 
		}
	}	
	
	public static Transform FindParent(Transform t, string name){
		while(t != null){
			if (t.name == name){
				return t;
			}
			t = t.parent;
		}
		return null;
	}	
	
	public static T FindParentComponent<T>(Transform t){
		while(t != null){
			T comp = t.GetComponent<T>();
			if (comp != null){
				return comp;
			}
			t = t.parent;
		}
		return default(T);
	}

    public static void Shuffle<T>(T[] t){
        int n = t.Length;
        for (int i=0; i<(n-1); i++) {
            T tmp = t[i];
            int j = UnityEngine.Random.Range (i, n);
            t[i] = t[j];
            t[j] = tmp;
        }       
    }

    public static bool IsDiffSign(float a, float b, float thresh){
        if (Mathf.Abs(b) < thresh){
            return false;
        }
        return ((a > 0f) && (b < 0f) || (a < 0f) && (b > 0f));
    } 
	private static float SafeAtan2(float y, float x, float mag){
		if (Mathf.Abs(x) * 50f < mag && Mathf.Abs(y) * 50f < mag){
			return 0f;
		}
		return Mathf.Atan2(y, x);
	}
	public static float Angle(float x, float y){
		if (x < 0f){
			return 360f - Mathf.Atan2(x, y) * Mathf.Rad2Deg * -1f;
		}
		return Mathf.Atan2(x, y) * Mathf.Rad2Deg;
	}

    // Reference: http://www.gamedev.net/topic/509212-rectangle-division/page__view__findpost__p__4336623
    public static Rect ScaleRect(Rect rect, float scaleX, float scaleY = float.NaN){
		if (float.IsNaN(scaleY)){
			scaleY = scaleX;
		}
        return Rect.MinMaxRect(rect.center.x - rect.width * scaleX/2f, rect.center.y - rect.height * scaleY/2f, rect.center.x + rect.width * scaleX/2f, rect.center.y + rect.height * scaleY/2f);
    }   
	public static Rect MinMaxRect(Vector2 min, Vector2 max){
		return Rect.MinMaxRect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y));
	}
    public static Rect TransformRect(Transform t, Rect rect){
        return MinMaxRect(t.TransformPoint(rect.min), t.TransformPoint(rect.max));
    }   
	
	public static Bounds GetPrefabBounds(Transform transform, string[] ignoreObjPrefix = null, Type[] ignoreComponents = null){
		Renderer r = transform.GetComponent<Renderer> ();
		Bounds b = (r != null && r.enabled) ? r.bounds : new Bounds (transform.position, Vector3.zero);
		foreach (Transform tc in transform){
			if (!tc.gameObject.activeInHierarchy){
				continue;
			}
			// check exclusions
			if (ignoreObjPrefix != null){
                bool doContinue = false;
				foreach (string ps in ignoreObjPrefix){
					if (tc.name.StartsWith(ps)){
						doContinue = true;
						break;
					}
				}	
				if (doContinue){
					continue;
				}
			}
			if (ignoreComponents != null){
                bool doContinue = false;
				foreach (Type ty in ignoreComponents){
					if (tc.GetComponent(ty) != null){
						doContinue = true;
						break;
					}
				}
				if (doContinue){
					continue;
				}			
			}
			
			b.Encapsulate(GetPrefabBounds(tc, ignoreObjPrefix, ignoreComponents));
		}
		return b;
	}
    #region PLAYER_PREFS

    public static string DateToStr(DateTime date){
        return date.ToBinary().ToString();
    }
    public static DateTime StrToDate(string str){
        try	{
            return DateTime.FromBinary(Convert.ToInt64(str));
        }
        catch (FormatException e)	{
            throw new FormatException ("Unable to Parse date string: " + str);
        }           
    }
    #endregion

    #region FILE_SYSTEM

	public static DateTime GetPrefsDate(string key, DateTime defaultValue){
		if (PlayerPrefs.HasKey(key)){
			return StrToDate(PlayerPrefs.GetString(key));
		}
		return defaultValue;
	}
	
	public static void SetPrefsDate(string key, DateTime value){
		PlayerPrefs.SetString(key, DateToStr(value));
	}
	
    public static List<string> GetFileList(string path, string[] extensions, int sort = 1){    
        List<string> res = new List<string>();
        if (!Directory.Exists(path)){
            return res;
        }   
        DirectoryInfo dirInfo = new DirectoryInfo(path);
        foreach (string extension in extensions){
            string ext = (extension == string.Empty) ? string.Empty : ("." + extension);
			FileInfo[] infos = dirInfo.GetFiles("*" + ext);
            foreach (FileInfo info in infos){
                res.Add(info.FullName);
            }
        }
        if (sort == 1){
			res.Sort((f1, f2) => Path.GetFileNameWithoutExtension(f1).CompareTo(Path.GetFileNameWithoutExtension(f2)));
		}	
		else if (sort == 0){
			res.Sort((f1, f2) => -Path.GetFileNameWithoutExtension(f1).CompareTo(Path.GetFileNameWithoutExtension(f2)));		
		}
		return res;
    }

	public static void SafeDestroy(GameObject obj){
		obj.name += DESTROYED_NAME_SUFFIX;
		GameObject.Destroy(obj);
	}
	
	public static bool IsDestroyed(GameObject obj){
		return obj == null || obj.name.EndsWith(DESTROYED_NAME_SUFFIX);
	}

    #endregion

    #region EASING
    
    public static float EaseSigmoid(float t, float s, float c = 0.5f){
        float raw = 1f / (1f + Mathf.Exp(-s * (t - c)));
        float min = 1f / (1f + Mathf.Exp(-s * (0f - c)));
        float max = 1f / (1f + Mathf.Exp(-s * (1f - c)));
        return (raw - min) / (max - min);
    }   

    public static float EasePower(float t, float p){
        float a = Mathf.Pow(t, p);
        return a / (a + Mathf.Pow(1f-t, p));
    }   
    
    #endregion
	
	#region AGGREGATE EXCEPTION

	public static string GetAggregatedExceptionMessage(AggregateException ae){
		List<string> messages = new List<string>();
		foreach (Exception ex in ae.Flatten().InnerExceptions){
			messages.Add(ex.Message);
		}
		return string.Join(", ", messages.ToArray());
	}
	
	#endregion

	#region VECTOR_HELPERS

	public static Vector3 SetV3xyz(Vector3 v, float? x, float? y, float? z){
		if (x != null){
			v.x = x.Value;
		}
		if (y != null){
			v.y = y.Value;
		}
		if (z != null){
			v.z = z.Value;
		}
		return v;
	}

	public static Vector2 SetV2xy(Vector2 v, float? x, float? y){
		if (x != null){
			v.x = x.Value;
		}
		if (y != null){
			v.y = y.Value;
		}
		return v;
	}

	public static void SetLocalPosVals(this Transform t, float? x, float? y, float? z){
		t.localPosition = SetV3xyz(t.localPosition, x, y, z);
	}

	public static void SetWorldPosVals(this Transform t, float? x, float? y, float? z = null){
		t.position = SetV3xyz(t.position, x, y, z);
	}


	public static void SetPixelArea(this Texture2D tx, float x, float y, Color c, int size = 0){
		int ix = (int)x;
		int iy = (int)y;
		for (int px = ix - size; px <= ix + size; px++){
			for (int py = iy - size; py <= iy + size; py++){
				tx.SetPixel(px, py, c);
			}
		}
		tx.Apply();
	}
	public static void SetPixelArea(this Texture2D tx, Vector2 pos, Color c, int size = 0){
		SetPixelArea(tx, pos.x, pos.y, c, size);
	}
	public static Rect Union(this Rect r1, Rect r2){
		return Rect.MinMaxRect(Mathf.Min(r1.xMin, r2.xMin), Mathf.Min(r1.yMin, r2.yMin), 
		                       Mathf.Max(r1.xMax, r2.xMax), Mathf.Max(r1.yMax, r2.yMax));
	}
	
	#endregion

	public static float LerpTimeFactor(float changeRate, float refFPS = -1f, float deltaTime = -1f){
		if (refFPS == -1f){
			refFPS = referenceFPS;
		}
		if (changeRate == 0f){
			return 0f;
		}
		if (changeRate == 1f){
			return 1f;
		}
		if (deltaTime == -1f){
			deltaTime = Time.deltaTime;
		}
		return 1f - Mathf.Pow(1f - changeRate, deltaTime * refFPS);
	}
	
	public static void LogIf(bool condition, object message){
		if (condition){
			Debug.Log(message);
		}
	}
	
	public static Vector3 V3RadialClamp(Vector3 vector, Vector3 center, float radius){
		Vector3 dVec = vector - center;
		float d = dVec.magnitude;
		if (d > radius){
			return center + dVec * (radius / d);
		}
		return vector;
	}

	//stackoverflow.com/questions/11743160/how-do-i-encode-and-decode-a-base64-string
	public static string Base64NoSlashEncode(string plainText){
		return Base64Encode(plainText).Replace('/', '_');
	}
	public static string Base64NoSlashDecode(string base64WithSlashEncodedData){
		return Base64Decode(base64WithSlashEncodedData.Replace('_', '/'));
	}

	private static readonly char[] base64Padding = { '=' };

	public static string Base64UriSafeEncode(byte[] data){
		return Convert.ToBase64String(data).TrimEnd(base64Padding).Replace('/', '_').Replace('+', '-');
	}

	public static byte[] Base64UriSafeDecode(string base64str) {
		string incoming = base64str.Replace('_', '/').Replace('-', '+');
		switch (base64str.Length % 4)
		{
		case 2: incoming += "=="; break;
		case 3: incoming += "=";  break;
		}
		return Convert.FromBase64String(incoming);
	}

	public static string Base64Encode(string plainText){
		byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
		return System.Convert.ToBase64String(plainTextBytes);
	}
	public static string Base64Decode(string base64EncodedData){
		byte[] base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
		return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
	}

	public static float InchesToScreenPoints(float inches){
		return inches * (Screen.dpi < 25f || Screen.dpi > 1000f ? 10f : Screen.dpi);
	}
	
	public static bool IsWorldVectorInScreen(Vector3 v){
		Vector3 pos = Camera.main.WorldToViewportPoint(v);
		return pos.x >= 0f && pos.x <= 1f && pos.y >= 0f && pos.y <= 1f;
	}
	
	public static bool IsWorldVectorOverGUI(Vector3 v){
		EventSystem system = EventSystem.current;
		if (system != null){
			PointerEventData eventData = new PointerEventData(system);
			eventData.position = (Vector2)Camera.main.WorldToScreenPoint(v);
			List<RaycastResult> raycastResults = new List<RaycastResult>();
			system.RaycastAll(eventData, raycastResults);
			return raycastResults.Count > 0;	
		}
		return false;
	}

	public static Vector3 ScreenDeltaToWorld(Vector2 delta, Camera cam = null){
		if (cam == null){
			cam = Camera.main;
		}
		if (cam == null){
			return new Vector3();
		}
		if (!cam.orthographic) {
			throw new Exception("Non orthographic camera not supported: " + cam.name);
		}		
		Vector3 scale = cam.ScreenToWorldPoint(Vector3.one) - cam.ScreenToWorldPoint(Vector3.zero);
		return Vector3.Scale(delta, scale);
	}

	// used to ignore the (Clone) in obj names after instantiation
	public static string CleanObjName(string name){
		string[] splits = name.Split(new char[]{'('});
		return splits[0].Trim();
	}

	public static float StandardizeAngle(float a){
		while (a >= 360f){
			a -= 360f;
		}
		while (a < 0f){
			a += 360f;
		}
		return a;
	}
	
	// From: http://unity3d.com/support/documentation/ScriptReference/
	// EventSystems.IPointerClickHandler.OnPointerClick.html
	public static void TriggerPointerEnterDownUpEvents(GameObject obj){
		PointerEventData pointer = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(obj, pointer, ExecuteEvents.pointerEnterHandler);
        ExecuteEvents.Execute(obj, pointer, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(obj, pointer, ExecuteEvents.pointerUpHandler);
	}
	public static void TriggerPointerUpEvent(GameObject obj){
		PointerEventData pointer = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(obj, pointer, ExecuteEvents.pointerUpHandler);
	}
	public static void TriggerPointerDownEvent(GameObject obj){
		PointerEventData pointer = new PointerEventData(EventSystem.current);
        ExecuteEvents.Execute(obj, pointer, ExecuteEvents.pointerDownHandler);
	}

	public static void PositionRectTransform(RectTransform rtrans, Vector3 worldPos, Camera cam){
		Vector2 pos = cam.WorldToViewportPoint(worldPos);
		pos = Vector2.Scale(pos - cam.rect.center, new Vector2(cam.rect.width, cam.rect.height)) + cam.rect.center;
		rtrans.anchorMin = pos;
		rtrans.anchorMax = pos;		
	}

	public static void DefIf<T>(ref T o, T cond, T def){
		if (o.Equals(cond)){
			o = def;
		}
	}

	public static string StringifyList<T>(List<T> list){
        string[] res = new string[list.Count];
        for (int i=0; i<list.Count; i++){
            res[i] = list[i].ToString();
        }
		return string.Join(", ", res);
	}

	private static int GetCullingMask(IEnumerable<string> layerNames){
		int mask = 0;
		foreach (string l in layerNames){
			mask |= (1 << LayerMask.NameToLayer(l));
		}
		return mask;
	}

	public static Texture2D RenderToTexture(Camera cam, int width, int height, List<string> layerNames = null, Texture2D resTx = null){
		if (resTx == null){
			resTx = new Texture2D(width, height, TextureFormat.ARGB32, false);
		}
		else {
			if (resTx.width != width || resTx.height != height){
				throw new InvalidOperationException("resTx dimensions differ from specified width / height");
			}
		}
		int oldMask = cam.cullingMask;
		if (layerNames != null){
			cam.cullingMask = GetCullingMask(layerNames);
		}
		RenderTexture renderTx = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.ARGB32);
		cam.targetTexture = renderTx;
		cam.Render();
		cam.targetTexture = null;
		cam.cullingMask = oldMask;
		RenderTexture currentActiveTx = RenderTexture.active;
		RenderTexture.active = renderTx;
		resTx.ReadPixels(new Rect(0, 0, renderTx.width, renderTx.height), 0, 0);
		resTx.Apply();
		RenderTexture.active = currentActiveTx;
		RenderTexture.ReleaseTemporary(renderTx);
		return resTx;
	}

	// http://forum.unity3d.com/threads/camera-forcerenderingoption-issues.8242/#post-1464473
	public static Texture2D TextureToReadable(Texture texture){
		// Render the texture into a temporary texture buffer
		RenderTexture renderTx = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);		
		Graphics.Blit(texture, renderTx);
		// Set the renderTx as the active one for ReadPixels()
		RenderTexture currentActiveTx = RenderTexture.active;
		RenderTexture.active = renderTx;
		// Create a regular texture, and copy the content of the renderTx to it
		Texture2D retTx = new Texture2D(texture.width, texture.height);
		retTx.name = texture.name;
		retTx.ReadPixels(new Rect(0, 0, renderTx.width, renderTx.height), 0, 0);
		retTx.Apply();
		
		// Restore the previously active render texture
		RenderTexture.active = currentActiveTx;
		RenderTexture.ReleaseTemporary(renderTx);	
		return retTx;
	}

	public static Texture CaptureFrame(Camera cam = null){
		if (cam == null){
			cam = Camera.main;
		}
		Camera newCam = (Camera)GameObject.Instantiate(cam);
		newCam.CopyFrom(cam);
		
		cam = newCam;
		cam.backgroundColor = new Color(0f, 0f, 0f, 1f);	
		RenderTexture oldTarget = cam.targetTexture;
		RenderTexture renderTx = RenderTexture.GetTemporary(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
		cam.targetTexture = renderTx;
		Texture2D resTx = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		cam.Render ();					
		RenderTexture current = RenderTexture.active;
		RenderTexture.active = renderTx;
		resTx.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		resTx.Apply();					
		cam.targetTexture = oldTarget;
		GameObject.Destroy(cam.gameObject);
		RenderTexture.active = current;
		RenderTexture.ReleaseTemporary(renderTx);		
		return resTx;
	}

	// h [0, 1]
	public static float GetColorHue(Color c){
		float h, s, v;
		Color.RGBToHSV(c, out h, out s, out v);
		return h;
	}

	public static float[] GetColorHSV(Color c){
		float[] res = new float[3];
		Color.RGBToHSV(c, out res[0], out res[1], out res[2]);
		return res;
	}

	public static Dictionary<string, string> GetUriQueryParams(Uri uri){
		Dictionary<string, string> res = new Dictionary<string, string> ();
		if (!uri.OriginalString.Contains ("?")){
			return res;
		}
		string[] pars = uri.OriginalString.Split(new char[]{'?'}, 2)[1].Split (new char[]{ '&' });
		
		foreach (string s in pars){
			string[] splits = s.Split (new char[]{'='});
			
			res [Uri.UnescapeDataString (splits [0]).Replace ('+', ' ')] = 
				splits.Length == 1 ? string.Empty : Uri.UnescapeDataString (splits [1]).Replace ('+', ' ');
		}
		
		return res;
	}
	
	//From: http://stackoverflow.com/questions/485086/regex-c-sharp-remove-beginning-or-ending-portions-of-a-string
	public static string FileUrlToPath(string url){
		return Regex.Replace(url, "^file:(//)?", string.Empty);
	}

    #region APP_MANAGEMENT
    
	public static void ResetApp(){
		Debug.LogWarning("Deleting everything from: " + Application.persistentDataPath);
		// Clear Player Prefs
		PlayerPrefs.DeleteAll();
		// Delete everything from TMP folder first
		try	{
			string[] fileNames = Directory.GetFiles(Application.persistentDataPath + "/../tmp");
			foreach (string fileName in fileNames){
				File.Delete(fileName);
			}
		} catch (Exception e){
			Debug.Log ("Unable to to delete files from: " + Application.persistentDataPath + "/../tmp, error:" + e.Message);
		}
		//Delete everything in persistent Data Path
		string[] folderChildren = Directory.GetDirectories(Application.persistentDataPath);
		foreach (string directory in folderChildren){ 
			try {
				Directory.Delete(directory, true);
			} catch (Exception e){
				Debug.LogWarning("Unable to delete path: " + directory + ", error: " + e.Message);
			}	
		}
		// Delete all the files in persistent Data Path
		try	{
			string[] fileNames = Directory.GetFiles(Application.persistentDataPath);
			foreach (string fileName in fileNames){
				File.Delete(fileName);
			}
		} catch (Exception e){
			Debug.Log ("Unable to to delete files from: " + Application.persistentDataPath + "/../tmp, error:" + e.Message);
		}
	}
	
	#endregion

	#region IO

	public static WWW ReadFromFile(string fname){
		if (!fname.StartsWith ("File:", StringComparison.OrdinalIgnoreCase) & !fname.StartsWith ("jar:")) {
			fname = "File://" + fname;
		}
		WWW reader = new WWW(fname);
		while (!reader.isDone)
		{
			System.Threading.Thread.Sleep(0);
		}
		return reader;
	}
	// http://stackoverflow.com/questions/230128/how-do-i-copy-the-contents-of-one-stream-to-another
	public static void CopyTo(this Stream input, Stream output){
		byte[] buffer = new byte [16 * 1024];
		int read;		
		while ((read = input.Read (buffer, 0, buffer.Length)) > 0) {
			output.Write (buffer, 0, read);
		}
	}

	#endregion
}
