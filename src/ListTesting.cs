/*
 * Writes List behaviour to the Unity log. Awake runs only the date sort check; ListTest1 prints
 * Count, Capacity and names around a removal.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class ListTesting : MonoBehaviour {

	void Awake()
    {
        ListDateSortTest();
    }

    void ListDateSortTest()
    {
        List<DateTime> l = new List<DateTime>();
        DateTime d1 = new DateTime(2016, 12, 5, 21, 45, 00);
        DateTime d2 = d1.AddDays(1);
        DateTime d3 = d2.AddDays(1);

        l.Add(d1);
        l.Add(d2);
        l.Add(d3);
        // Sorting by the Date part ignores the time of day. The three values fall on different
        // days, so the order becomes d3, d2, d1.
        l = l.OrderByDescending(o => o.Date).ToList();

        for (int i = 0; i < l.Count; i++)
        {
            Debug.Log(l[i]);
        }
    }

    void ListTest1()
    {
        List<NameHolder> lst = new List<NameHolder>();
        Debug.Log(lst.Count);
        // A new empty List starts with Capacity 0. After the three adds it grows to 4.
        Debug.Log(lst.Capacity);
        lst.Add(new NameHolder("birinci"));
        lst.Add(new NameHolder("ikinci"));
        lst.Add(new NameHolder("ucuncu"));
        Debug.Log(lst.Count);
        Debug.Log(lst.Capacity);
        Debug.Log(lst[0].name);
        Debug.Log(lst[1].name);
        Debug.Log(lst[2].name);
        // RemoveAt(1) shifts the third item down to index 1. Count drops to 2, while Capacity
        // stays at 4.
        lst.RemoveAt(1);
        Debug.Log(lst.Count);
        Debug.Log(lst.Capacity);
        Debug.Log(lst[0].name);
        Debug.Log(lst[1].name);
        Debug.Log(lst[2].name);

    }
}
