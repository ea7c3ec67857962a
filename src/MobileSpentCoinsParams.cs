/// <summary>
/// Params for the spent-coins request, serialized as the pay log key and the float coin amount
/// under "payLogKey" and "spentCoins".
/// </summary>
public class MobileSpentCoinsParams
{
    public string payLogKey;
    public float spentСoins;

    private const string PAY_LOG_KEY = "payLogKey";
    private const string SPENT_СOINS = "spentCoins";

    public MobileSpentCoinsParams()
    {
    }

    public JsonObject.JSON ToJsonObject()
    {
        return new JsonObject.JSON { fields = { { PAY_LOG_KEY, payLogKey }, { SPENT_СOINS, spentСoins } } };
    }
}
