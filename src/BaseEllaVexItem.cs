/*
 * Base for items that show a person's score and avatar: a placeholder sprite stays visible until a
 * loaded texture whose id matches _personId replaces it.
 */
using UnityEngine;

public class BaseEllaVexItem : MonoBehaviour
{
	[SerializeField] protected TextMeshController _scoreTextMesh;
	[SerializeField] protected Renderer _realAvatarRenderer;
	[SerializeField] protected tk2dBaseSprite _dummy;
	protected string _personId;

	public virtual void Initialize(EllaVexPersonData data)
	{
		// The named sprite is used only when the person has no picture URL.
		if (data != null && string.IsNullOrEmpty(data.PictureUrl) && !string.IsNullOrEmpty(data.SpriteName))
		{
			_dummy.SetSprite(data.SpriteName);
		}
	}

	public virtual void OnAvatarLoaded(LoadedAvatarData data)
	{
		if (data != null && !string.IsNullOrEmpty(_personId) && data.Id == _personId)
		{
			_realAvatarRenderer.enabled = true;
			_realAvatarRenderer.material.mainTexture = data.Texture;
			_dummy.gameObject.SetActive(false);
		}
	}
}
