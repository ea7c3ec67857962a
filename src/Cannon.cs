/*
 * An unselectable cannon with a lives counter shown as text. Direct and nearby hits both run the
 * same delayed damage routine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cannon : SelectableItem
{
    public TextMesh CannonTextMesh;
    private int _lives;
    private bool _canDamage = true;

    public override bool IsCanSelect()
    {
        return false;
    }

    public void SetLives(int lives)
    {
        _lives = lives;
        RefreshCannonText();
    }

    public void DecreaseLives()
    {
        _lives--;
        RefreshCannonText();
    }

    public void RefreshCannonText()
    {
        CannonTextMesh.gameObject.SetActive(true);
        CannonTextMesh.text = _lives.ToString();
    }

    public override void DamageAsNearItem(TilesDestroyer destroyer)
    {
        _currentDestroyer = destroyer;
        StartCoroutine(PerformDamage());
    }

    public override void Damage(TilesDestroyer destroyer)
    {
        _currentDestroyer = destroyer;
        StartCoroutine(PerformDamage());
    }

    IEnumerator PerformDamage()
    {
        // The flag lets only the first hit in a 0.1 s window take a life. Every call still reports
        // after the delay, using the current lives and whichever destroyer was stored last.
        if (_canDamage)
        {
            _canDamage = false;
            DecreaseLives();
            var isDestroy = _lives <= 0;
            if (isDestroy)
            {
                // Bubbles appear on each hit that leaves zero or fewer lives.
                MyFieldController.ParticlesController.EmmitBuubles(Coords, Color.white);
            }
        }
        yield return new WaitForSeconds(0.1f);
        _canDamage = true;
        _currentDestroyer.OnSingleTileDamaged(this, _lives <= 0);
    }
}
