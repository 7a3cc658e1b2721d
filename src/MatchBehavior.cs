/*
 * Holds one match's display data on a scene object: id, teams, flag, league, and its date and time
 * as strings and as a DateTime.
 */
using UnityEngine;
using System;

public class MatchBehavior : MonoBehaviour {

    public int id;
    public string home;
    public string away;
    public string flag;
    public string league;
    public string dateString;
    public string timeString;
    public DateTime dateTime;
}
