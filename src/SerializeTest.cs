/*
 * Waits for GameSparks authentication and builds a sample match with three tips. It logs the match
 * as indented JSON, then sends compact JSON in a "test" event. From the reply's script data it
 * parses a match back and logs its away field.
 */
using GameSparks.Api.Requests;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class SerializeTest : MonoBehaviour
{


	IEnumerator Start()
	{
	

		// Polls once per frame; the coroutine stays here for as long as authentication has not
		// happened.
		while(!GameSparksManager.authenticated)
			yield return null;
		
	

			_Match m = new _Match();
		
			m.away = "Liverpool";
			m.home = "Galatasaray";
			m.id = 135;
			m.flag = "turkiye";
			m.league = "Super Lig";
			m.tips.Add(new _Tip(135,"Home Wins","1.75"));
			m.tips.Add(new _Tip(136,"Dep Wins","1.85"));
			m.tips.Add(new _Tip(137,"Draw","1.95"));


		Debug.Log(JsonUtility.ToJson(m,true));

		new LogEventRequest().SetEventKey("test").SetEventAttribute("test",JsonUtility.ToJson(m)).Send((response) =>
			{
				if(!response.HasErrors)
				{
					Debug.Log("added");
					// The "val" entry must hold JSON shaped like _Match for FromJson to fill it.
					string responseText = response.ScriptData.BaseData["val"].ToString();

					_Match nm = JsonUtility.FromJson<_Match>(responseText);
					Debug.Log(nm.away);
					Debug.Log("received");


				}else
				{
					Debug.Log("error");
					Debug.Log(response.Errors);
				}
				
			});








	}
}

[Serializable]
public class _Match
{
    public int id;
    public string home;
    public string away;
    public string flag;
    public string league;
    /// <summary>
    /// JsonUtility does not serialize DateTime, so this field is absent from the JSON.
    /// </summary>
    public DateTime datetime;
  
    public List<_Tip> tips;

    public _Match()
    {
        // Created here so callers can add tips straight after construction.
        tips = new List<_Tip>();
    }
}

[Serializable]
public class _Tip{
	public int id;
	public string tip;
	public string odd;

	public _Tip(int _id, string _tip, string _odd)
	{
		id = _id;
		tip = _tip;
		odd = _odd;
	}
}

[Serializable]
public class _Combine
{
    public _Tip[] tips;
    public _Match[] matches;
}
