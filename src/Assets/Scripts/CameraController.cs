/*
 * Moves the camera between a full-board view and a close view centred on one cell, and lets the
 * player drag it while close in. ZoomIn and ZoomOut are coroutines that hold Zooming true while
 * moving, so Pan and further zooms are refused until they finish. Each move eases toward its
 * target each frame for a fixed duration, then snaps onto it. The control hint appears on zoom-in
 * until it has faded once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CameraController : MonoBehaviour {

	public Text controlText;

	private static readonly float panSpeed = 10f;

	private static readonly float minX = -2.5f;
	private static readonly float minY = -0.5f;
	private static readonly float maxX = 2.5f;
	private static readonly float maxY = 0.5f;

	private bool textFaded;

	public bool ZoomedIn { get; private set; }

	public bool Zooming { get; private set; }

	private void Start()
	{
		ZoomedIn = false;
		Zooming = false;
		controlText.gameObject.SetActive(false);
	}

	public IEnumerator ZoomIn(float duration, int row, int col, float speed) {
		// A stored "zoom" preference other than 1 turns zooming off; when no value is stored, it
		// counts as 1.
		if (!ZoomedIn && !Zooming && PlayerPrefs.GetInt("zoom", 1) == 1) {
			ZoomedIn = true;
			Zooming = true;

			if (!textFaded) {
				controlText.gameObject.SetActive(true);
			}
			
			float timer = 0f;

			// X follows the row and y follows the column; z of -10 sets the zoomed-in depth.
			Vector3 target = new Vector3 (-Game.NUM_ROWS / 4 + (row - 1) / 2f, (col - Game.NUM_COLS / 2) / (Game.NUM_COLS - 1f), -10f);
			while (timer < duration) {
				timer += Time.deltaTime;
				yield return new WaitForEndOfFrame ();
				transform.position = Vector3.Lerp(transform.position, target, speed * Time.deltaTime);
			}

			Zooming = false;
			transform.position = target;

			if (!textFaded) {
				StartCoroutine (FadeText (2f, .5f));
			}
		}
	}

	private IEnumerator FadeText (float waitTime, float duration) {
		yield return new WaitForSeconds (waitTime);
		controlText.CrossFadeAlpha (0, duration, false);
		// Once this is set, later zoom-ins no longer show the hint.
		textFaded = true;
	}

	public IEnumerator ZoomOut(float duration, float speed) {
		if (ZoomedIn && !Zooming) {
			ZoomedIn = false;
			Zooming = true;
			float timer = 0f;

			// Doubles the current depth; for example, z of -10 becomes -20.
			Vector3 target = new Vector3(0f, 0f, 2 * transform.position.z);
			while (timer < duration) {
				timer += Time.deltaTime;
				yield return new WaitForEndOfFrame();
				transform.position = Vector3.Lerp(transform.position, target, speed * Time.deltaTime);
			}

			Zooming = false;
			transform.position = target;
		}
	}

	public void Pan(Vector3 deltaPosition) {
		if (ZoomedIn && !Zooming) {
			// Z is negative here, so the drag is reversed and scaled down; with z of -10, a delta
			// of 100 moves the camera -1 unit.
			transform.Translate(deltaPosition / (panSpeed * transform.position.z));
			transform.position = new Vector3(Mathf.Max(minX, transform.position.x), Mathf.Max(minY, transform.position.y), transform.position.z);
			transform.position = new Vector3(Mathf.Min(maxX, transform.position.x), Mathf.Min(maxY, transform.position.y), transform.position.z);
		}
	}

	/// <summary>
	/// Checks neither ZoomedIn nor Zooming, so it can run at the same time as a zoom.
	/// </summary>
	public IEnumerator PanCamera(Vector3 target, float duration, float speed) {
		float timer = 0f;
		while (timer < duration) {
			timer += Time.deltaTime;
			yield return new WaitForEndOfFrame();
			transform.position = Vector3.Lerp(transform.position, target, speed * Time.deltaTime);
		}
		transform.position = target;
	}
}
