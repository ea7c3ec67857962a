using System.Collections.Generic;
using Odnoklassniki;
using Odnoklassniki.HTTP;
using UnityEngine;

/// <summary>
/// Odnoklassniki SDK services outside the login itself: the SDK start, the install source (was
/// the game installed from OK's platform), the launch report and the payment report. The install
/// source is known only on Android; elsewhere the game does not count as coming from OK.
/// </summary>
public class OdnoklassnikiSDKHelper : MonoBehaviour
{
    private const string INSTALL_SOURCE_KEY = "ok_install_source";

    private bool _launchReported;

    /// <summary>
    /// Starts the SDK at the game's start, so that a later login finds it ready.
    /// </summary>
    public void InitAtStartOK()
    {
        if (OK.IsInitialized)
            return;

        OK.Init(delegate (bool success)
        {
            Debug.Log("OK init at start: " + success);
        });
    }

    /// <summary>
    /// Asks OK once whether this device's install came from OK's platform and keeps the answer.
    /// </summary>
    public void StartCheckInstallSourceOK()
    {
        if (Application.platform != RuntimePlatform.Android || PlayerPrefs.HasKey(INSTALL_SOURCE_KEY))
            return;

        var args = new Dictionary<string, string>();
        args["adv_id"] = AppController.GetInstance().AnalyticsSender.IdBridge.GetAndroidID();
        OK.API("sdk.getInstallSource", Method.GET, args, delegate (Response response)
        {
            int source = 0;
            if (response.Object != null && response.Object.ContainsKey("source"))
                int.TryParse(response.Object["source"].ToString(), out source);
            PlayerPrefs.SetInt(INSTALL_SOURCE_KEY, source);
            PlayerPrefs.Save();
        }, true);
    }

    public bool OdnoklasnikiFromPlatform()
    {
        return PlayerPrefs.GetInt(INSTALL_SOURCE_KEY, 0) > 0;
    }

    /// <summary>
    /// Reports the launch to OK once per run, after the first successful OK login.
    /// </summary>
    public void ReportLaunch()
    {
        if (_launchReported)
            return;

        _launchReported = true;
        var args = new Dictionary<string, string>();
        args["stats"] = "launch";
        OK.API("sdk.reportStats", Method.GET, args, delegate (Response response)
        {
            Debug.Log("OK launch reported: " + response.message);
        }, true);
    }

    /// <summary>
    /// Reports a purchase to OK when the player is logged in through OK.
    /// </summary>
    public void TryReportPayment(PurchaseData purchaseData, double price, string currencyCode)
    {
        SocialWorker socialWorker = AppController.GetInstance().SocialWorker;
        if (!socialWorker.IsLogined() || socialWorker.GetCurrentType() != SocialNetworkType.OK)
            return;

        var args = new Dictionary<string, string>();
        args["trx_id"] = purchaseData.TransactionID;
        args["amount"] = price.ToString(System.Globalization.CultureInfo.InvariantCulture);
        args["currency"] = currencyCode;
        OK.API("sdk.reportPayment", Method.GET, args, delegate (Response response)
        {
            Debug.Log("OK payment reported: " + response.message);
        }, true);
    }
}
