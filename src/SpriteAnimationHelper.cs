/*
 * Copies AnimatedColor onto the sprite every frame, so any change to the field shows on the next
 * frame.
 */
using UnityEngine;

public class SpriteAnimationHelper : MonoBehaviour
{
    public tk2dSprite MainSprite;
    public Color AnimatedColor;

    void Update()
    {
        MainSprite.color = AnimatedColor;
    }
}
