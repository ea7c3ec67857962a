using System.Collections.Generic;

/// <summary>
/// The game server's answer to authentication/getMobileActions:
/// {"success":..., "data":{"success":..., "doc_version":"...", "sales":[...]}}. Each sale is a
/// named offer for a payment group between two unix times. An empty list means the schedule
/// the client holds (its doc_version) is current. A reply that isn't JSON reads as unsuccessful.
/// </summary>
public class SaleSchedule
{
    public bool success;
    public SaleScheduleData data;

    public SaleSchedule()
    {
        data = new SaleScheduleData();
    }

    public static SaleSchedule CreateFromJson(string json)
    {
        SaleSchedule answer = new SaleSchedule();
        if (string.IsNullOrEmpty(json) || !json.TrimStart().StartsWith("{"))
            return answer;

        JsonObject.JSON root = new JsonObject.JSON(json);
        answer.success = root.ToBoolean("success");
        JsonObject.JSON data = root.ToJSON("data");
        if (data != null)
        {
            answer.data.success = data.ToBoolean("success");
            answer.data.doc_version = data.ToString("doc_version");
            foreach (JsonObject.JSON saleJson in data.ToArray<JsonObject.JSON>("sales"))
            {
                Sale sale = new Sale();
                sale.name = saleJson.ToString("name");
                sale.pay_group = saleJson.ToInt("pay_group");
                sale.start_time = saleJson.ToInt("start_time");
                sale.end_time = saleJson.ToInt("end_time");
                answer.data.sales.Add(sale);
            }
        }
        return answer;
    }

    public class SaleScheduleData
    {
        public bool success;
        public string doc_version;
        public List<Sale> sales = new List<Sale>();
    }

    public class Sale
    {
        public string name;
        public int pay_group;
        public int start_time;
        public int end_time;
    }
}
