/*
 * Plain data holder on a GameObject, with no behavior of its own.
 */
using UnityEngine;

public class TipBehavior : MonoBehaviour
{	
	public int id;
	public int idMatch;
	public bool isNew;
	public string tip;
	public float odd;
}
