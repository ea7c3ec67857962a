using JsonObject;

public enum StoreTypes
{
    Google
}

/// <summary>
/// A store entry of Payment/OpenIabConfiguration: the store type and its public key.
/// </summary>
public class ItemStore
{
    public StoreTypes Type;
    public string PublicKey;

    public void ReadFromJson(JSON jsonObject)
    {
        Type = (StoreTypes) System.Enum.Parse(typeof (StoreTypes), jsonObject.ToString("type"));
        PublicKey = jsonObject.ToString("public_key");
    }
}
