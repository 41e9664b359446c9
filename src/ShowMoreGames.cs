/*
 * Opens a fixed external web page when Show is called.
 */
using UnityEngine;

public class ShowMoreGames : MonoBehaviour 
{
	public void Show()
	{
		Application.OpenURL("http://www.moregames.example");
	}
}
