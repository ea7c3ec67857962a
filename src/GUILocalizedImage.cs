/*
 * Points a tk2d sprite at a per-language sprite collection and keeps its current sprite name, so
 * each collection needs a sprite under every name in use. Start applies the current language when
 * a flag asks for it, and LangManager calls ChangeLanguage again on later switches.
 */
using UnityEngine;

public class GUILocalizedImage : MonoBehaviour
{
    public bool IsSelfInitialize = false;
    public bool IsRuntimeInstantiate { get; set; }

    private tk2dSpriteCollectionData _spriteData;
    private tk2dSprite _sprite;

    void Awake()
    {
        _sprite = GetComponent<tk2dSprite>();
    }

    // Use this for initialization
    void Start ()
    {
        if (IsSelfInitialize)
            ChangeLanguage(LangManager.CurrentLanguage);

        if (IsRuntimeInstantiate)
            LangManager.SetImage(this);
    }

    public void ChangeLanguage(LangType lang)
    {
        // Only EN and RU load a collection. Other languages keep the previous _spriteData, which
        // is null on a first call and so logs the error.
        switch (lang)
        {
            case LangType.EN:
                _spriteData = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("Eng");
                break;
            case LangType.RU:
                _spriteData = tk2dSystem.LoadResourceByName<tk2dSpriteCollectionData>("Ru");
                break;
        }


        if (_spriteData != null)
        {
            if (_sprite != null)
            {
                _sprite.SetSprite(_spriteData, _sprite.CurrentSprite.name);
                SendMessageUpwards("FitCollider", SendMessageOptions.DontRequireReceiver);
            }
            else
                Debug.LogError("GUILocalizedImage: _sprite is null!" + name);
        }
        else
        {
            Debug.LogError("GUILocalizedImage: _spriteData is null! " + gameObject.name + " | " + Application.loadedLevelName);
        }
    }
}
