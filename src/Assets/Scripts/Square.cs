using UnityEngine;
using UnityEngine.UI;

// Constains the row and column and is a GameObject.
public class Square : MonoBehaviour
{
	// Row value.
	public int Row;

	// Column value.
	public int Column;
}
