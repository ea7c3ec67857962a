/*
 * Counts down two BreakedStep calls, then asks the field controller to remove it by coords.
 */
using UnityEngine;

public class Breaked : BaseItem
{
    public int LifeTime;

    void Awake()
    {
        LifeTime = 2;
    }
    public void BreakedStep()
    {

        LifeTime--;
        if (LifeTime <= 0)
        {
            MyFieldController.DestroyBreaked(Coords);
        }
    }
}
