/*
 * Keeps a list of cached offer-wall banners, each with an ID, an expiration date string and a file
 * path. It converts the list to and from JSON of the form {"items": [{"id", "expiration_day",
 * "path"}, ...]}. Callers read it with ReadFromJson, query it with IsBannerCached and
 * GetExpiredBanners, record downloads with ReportBannerLoaded and write it back with ToJsonObject.
 */
using JsonObject;
using System.Collections.Generic;
using System;
using UnityEngine;

public class OfferWallCacheData
{
    public List<OfferWallCacheItem> Items;
    private const string ITEMS = "items";
    private string _cacheBannerPath;

    public OfferWallCacheData()
    {
        Items = new List<OfferWallCacheItem>();
    }

    public void ReadFromJson(JSON json)
    {
        // Appends to Items without clearing them, so reading twice duplicates the entries.
        JSON[] jsonItems = json.ToArray<JSON>(ITEMS);
        foreach (JSON itemJson in jsonItems)
        {
            OfferWallCacheItem item = new OfferWallCacheItem();
            item.ReadFromJson(itemJson);
            Items.Add(item);
        }
    }

    public JSON ToJsonObject()
    {
        JSON jsonObj = new JSON();
        List<JSON> itemsJson = new List<JSON>();

        foreach (var item in Items)
        {
            itemsJson.Add(item.ToJsonObject());
        }

        // Stored as an array of item objects, the shape that ReadFromJson expects.
        jsonObj.fields.Add(ITEMS, itemsJson.ToArray());

        return jsonObj;
    }

    /// <summary>
    /// Matches on ID only, so an expired entry still counts as cached.
    /// </summary>
    public bool IsBannerCached(OfferWallBannerInfo info)
    {
        foreach (var item in Items)
        {
            if (item.ID == info.ID)
            {
                return true;
            }
        }

        return false;
    }

    public List<OfferWallCacheItem> GetExpiredBanners(DateTime toTime)
    {
        List<OfferWallCacheItem> result = new List<OfferWallCacheItem>();

        foreach (var item in Items)
        {
            DateTime expirationDate;
            
            // A date that fails to parse is never reported as expired.
            if (DateTime.TryParse(item.ExpirationDate, out expirationDate))
            {
                // The comparison is strict, so an item is not expired at its exact expiration
                // time.
                if (toTime > expirationDate)
                {
                    result.Add(item);
                }
            }
        }
        
        return result;
    }
    
    /// <summary>
    /// A known ID only gets a new expiration and keeps its path. A new entry's path is
    /// path + ID + ".jpg", e.g. 42 gives "...42.jpg".
    /// </summary>
    public void ReportBannerLoaded(int bannerId, DateTime expirationDate, string path)
    {
        bool isExisting = false;
        foreach (var item in Items)
        {
            // The loop does not stop at a match, so every entry with this ID is updated.
            if (item.ID == bannerId)
            {
                // Written as "yyyy.MM.dd HH:mm:ss", the string that GetExpiredBanners parses back.
                item.ExpirationDate = expirationDate.ToString("yyyy.MM.dd HH:mm:ss");
                isExisting = true;
            }
        }

        if (!isExisting)
        {
            var newItem = new OfferWallCacheItem();
            newItem.ExpirationDate = expirationDate.ToString("yyyy.MM.dd HH:mm:ss");
            newItem.ID = bannerId;
            newItem.Path = path + bannerId.ToString() + ".jpg";

            Items.Add(newItem);
        }
    }
}

public class OfferWallCacheItem
{
    public int ID;
    public string ExpirationDate;
    public string Path;

    private const string ID_KEY = "id";
    private const string EXPIRATION_DAY_KEY = "expiration_day";
    private const string PATH_KEY = "path";

    public OfferWallCacheItem()
    {

    }

    public void ReadFromJson(JSON json)
    {
        ID = json.ToInt(ID_KEY);
        ExpirationDate = json.ToString(EXPIRATION_DAY_KEY);
        Path = json.ToString(PATH_KEY);
    }

    public JSON ToJsonObject()
    {
        JSON jsonObj = new JSON();
        jsonObj.fields.Add(ID_KEY, ID);
        jsonObj.fields.Add(EXPIRATION_DAY_KEY, ExpirationDate);
        jsonObj.fields.Add(PATH_KEY, Path);

        return jsonObj;
    }
}
