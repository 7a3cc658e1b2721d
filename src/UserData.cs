/*
 * Plain data classes for matches, tips and combines, in two regions. In LIST, UCombine flattens
 * paired UTip and UMatch items into CMatch rows with string dates. In DB, Match and Combine keep
 * DateTime values and nested lists. Every class except CombineToCreate is marked Serializable.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

#region LIST

[Serializable]
public class UMatch
{
    public int _id;
    public string flag;
    public string league;
    public string home;
    public string away;
    public string date;
    public string time;
    public DateTime datetime;

}

[Serializable]
public class UTip
{
    public int _id;
    public int _idMatch;
    public string tip;
    public string odd;
}

[Serializable]
public class UCombine
{

    [Serializable]
    public class CMatch
    {
        public int _idTip;
        public string flag;
        public string league;
        public string home;
        public string away;
        public string tip;
        public string odd;
        public string datetime;
    }
    public int _idCombine;
    public List<CMatch> matches;
    public int oddRange;
    public string totalOdds;
    public string datetime;


    public UCombine()
    {

    }
    /// <summary>
    /// Pairs _tips[i] with _matches[i] by index. _matches needs at least as many items as _tips, or
    /// indexing throws ArgumentOutOfRangeException.
    /// </summary>
    public UCombine(int _combineID, List<UTip> _tips, List<UMatch> _matches)
    {
        _idCombine = _combineID;
        matches = new List<CMatch>();
        for (int i = 0; i < _tips.Count; i++)
        {
            UMatch m = _matches[i];
            UTip t = _tips[i];
            CMatch cm = new CMatch();
            cm._idTip = t._id;
            cm.tip = t.tip;
            cm.odd = t.odd;
            cm.flag = m.flag;
            cm.league = m.league;
            cm.home = m.home;
            cm.away = m.away;
            // DateTime.ToString() uses the current culture's format, so the stored text can differ
            // between devices.
            cm.datetime = m.datetime.ToString();
            matches.Add(cm);
        }

    }
}

#endregion

#region DB

[Serializable]
public class Match
{
    public int _id ;
    public string flag  ;
    public string league  ;
    public DateTime datetime  ;
    public string dateString  ;
    public string timeString  ;
    public string home  ;
    public string away;
    public int drawable;
    public int actual;
    public List<Tip> tips;
    public List<int> tipIDs;
    public Transform __tipsParent;
    public bool __isTipsShown;

    /// <summary>
    /// Creates both lists up front, so callers can Add to tips and tipIDs without null checks.
    /// </summary>
    public Match()
    {
        tips = new List<Tip>();
        tipIDs = new List<int>();
    }
}

[Serializable]
public class Tip
{
    public int _id  ;
    public int _idMatch  ;
    public string tip  ;
    public string odd;
}

[Serializable]
public class Combine
{
    public int _idCombine;
    public List<int> tips;
    public List<Match> matches;
    public string totalOdds;
    public int oddRange;
    public DateTime datetime;
    public int show;

    public Combine()
    {
        tips = new List<int>();
        matches = new List<Match>();
        // Only this constructor sets show to 1 and creates the lists.
        show = 1;
    }

    /// <summary>
    /// This constructor leaves tips and matches null and show at 0.
    /// </summary>
    public Combine(int id)
    {
        _idCombine = id;
    }
}


public class CombineToCreate
{
    public int matchNumber;
    public int oddRange;
}

#endregion
