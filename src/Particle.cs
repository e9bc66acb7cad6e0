using UnityEngine;

/// <summary>
/// A one-shot particle: over lifetime seconds its sprite fades from startingColor to finalColor,
/// then it switches itself off, so a pooled one can be emitted again.
/// </summary>
public class Particle : MonoBehaviour {
	public Color startingColor = Color.white;
	public Color finalColor = new Color(1f, 1f, 1f, 0f);
	public float lifetime = 0.5f;

	[SerializeField] private SpriteRenderer sr;
	private float timer;

	void Awake() {
		if (sr == null)
			sr = GetComponent<SpriteRenderer>();
	}

	void OnEnable() {
		timer = 0;
	}

	void Update() {
		timer += Time.deltaTime;

		if (sr != null)
			sr.color = Color.Lerp(startingColor, finalColor, timer / lifetime);

		if (timer >= lifetime)
			gameObject.SetActive(false);
	}
}
