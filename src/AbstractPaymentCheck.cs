/*
 * Base component for payment checkers: subclasses implement Init and CheckPayment and report each
 * outcome through the protected helper, which raises OnPaymentCheckFinished.
 */
using System;
using UnityEngine;

public abstract class AbstractPaymentCheck : MonoBehaviour
{
    public event Action<IPaymentCheckResult> OnPaymentCheckFinished;
    public abstract void Init();
    public abstract void CheckPayment(IPaymentCheckItem data);

    protected void FireOnPaymentCheckFinishedEvent(IPaymentCheckResult result)
    {
        if (OnPaymentCheckFinished != null)
            OnPaymentCheckFinished(result);
    }
}
