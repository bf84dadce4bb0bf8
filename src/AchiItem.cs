/*
 * Shows one achievement row: Awake caches the icon renderer and the title and description text
 * children, which Setup then fills and update toggles the icon visibility.
 */
using UnityEngine;
using Drakkar.TextBox;

public class AchiItem : MonoBehaviour {

	internal Renderer icon;
	internal CCText title;
	internal CCText desc;

	internal Transform _transform;

	void Awake( ) {
		_transform = transform;
		icon = transform.Find("icon").renderer;
		title = transform.Find("title").GetComponent<CCText>();
		desc = transform.Find("desc").GetComponent<CCText>();
	}

	public void Setup ( bool active, string tit, string des ) {
		icon.enabled = active;
		title.Text = tit;
		desc.Text = des;
	}
	public void update ( bool active ) {
		icon.enabled = active;
	}
}
