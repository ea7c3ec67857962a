/*
 * Builds an ordered list of people for a friends panel and requests avatar pictures for the
 * entries that have one. The player comes first, followed by friends sorted by descending score or
 * by built-in bot entries. Init fills the list, LoadAvatars walks it, and subclasses override
 * RefreshGraphics and OnAvatarLoaded to draw it. The avatar loader is fetched lazily from the
 * AppController singleton and is shared by Init, OnEnable and OnDisable. The loaded-avatar event
 * stays subscribed only while the component is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

public class EllaVexController : MonoBehaviour
{

    /// <summary>
    /// After Init, slot 0 always holds the player; later slots hold friends or bots in the order
    /// Init adds them.
    /// </summary>
    protected List<EllaVexPersonData> _persons;
    protected AvatarLoader _loader;

    /// <summary>
    /// When others is not null, it is sorted in place, so the caller's array order changes. With
    /// callFromChampionList, each visited slot is first filled with a bot and then overwritten when
    /// a friend exists for that slot. Without the flag, slots are added only for friends.
    /// </summary>
    public virtual void Init(EllaVexPersonData player, EllaVexPersonData[] others = null, bool callFromChampionList = false)
    {
        FindAvatarLoader();

        _persons = new List<EllaVexPersonData>();

        // Copy with true marks this entry as the player; friend copies get isPlayer false.
        _persons.Add(new EllaVexPersonData());
        _persons[0].Copy(player, true);


        if (others != null)
        {
            // CompareTo orders by descending score, so after sorting others[0] is the highest
            // scorer and lands in slot 1.
            Array.Sort(others);
        }

        // The bound is Length + 1, so every friend is used; 5 friends fill slots 1 to 5.
        if (others != null && others.Length>1)
        {
            int slotCount = 0;

            if (others.Length == 2)
            {
                slotCount = others.Length + 1;
            }
            else
            {
                slotCount = others.Length + 1;
            }


            for (int i = 1; i < slotCount; i++)
            {


                if (callFromChampionList)
                {
                    _persons.Add(new EllaVexPersonData());
                    _persons[i].MakeDummy(i);
                }

                if (others != null)
                {
                    int index = i - 1;
                    if (index >= 0 && index < others.Length)
                    {
                        // With callFromChampionList the slot was already added as a bot above, so
                        // adding it again would shift later entries.
                        if (!callFromChampionList)
                        {
                            _persons.Add(new EllaVexPersonData());
                        }
                        _persons[i].Copy(others[index]);
                    }
                }
            }
        }
        else
        {
            // This path handles null, empty or one-friend input, and it always visits slots 1 and
            // 2. Example with callFromChampionList and one friend: slot 1 becomes the friend and
            // slot 2 keeps the bot from MakeDummy(2). Without the flag, the list is just the
            // player and the friend.
            for (int i = 1; i < 3; i++)
            {


                if (callFromChampionList)
                {
                    _persons.Add(new EllaVexPersonData());
                    _persons[i].MakeDummy(i);
                }

                if (others != null)
                {
                    int index = i - 1;
                    if (index >= 0 && index < others.Length)
                    {
                        if (!callFromChampionList)
                        {
                            _persons.Add(new EllaVexPersonData());
                        }
                        _persons[i].Copy(others[index]);
                    }
                }

            }
        }
        



    }

    /// <summary>
    /// Entries with no PictureUrl, such as bots made by MakeDummy, are skipped. Needs _loader,
    /// which Init or OnEnable sets.
    /// </summary>
    protected void LoadAvatars()
    {
        for (int i = 0; i < _persons.Count; i++)
        {
            if (!string.IsNullOrEmpty(_persons[i].PictureUrl))
            {
                _loader.LoadAvatar(_persons[i].PictureUrl, _persons[i].Id, true);
            }
        }
    }

    protected virtual void RefreshGraphics()
    {
       
    }

    protected virtual void OnAvatarLoaded(LoadedAvatarData data)
    {
       
    }



    /// <summary>
    /// The loader is looked up first so the subscription never runs on an unset field.
    /// </summary>
    protected virtual void OnEnable()
    {
        FindAvatarLoader();

        _loader.OnAvatarLoaded += OnAvatarLoaded;
    }

    protected virtual void OnDisable()
    {
       _loader.OnAvatarLoaded -= OnAvatarLoaded; 
    }


    /// <summary>
    /// Caches the loader on the first call; later calls keep the cached reference.
    /// </summary>
    protected void FindAvatarLoader()
    {
        if (_loader == null)
        {
            _loader = AppController.GetInstance().AvatarLoader;
        }
    }

    
}


public class EllaVexPersonData : IComparable
{
    public string Name;
    public int Score;
    public string PictureUrl;
    public string SpriteName;
    public string Id;

    public bool isPlayer;

    /// <summary>
    /// Returns the other entry's score minus this score, which sorts higher scores first. Comparing
    /// 100 with 300 gives 200, so 100 goes after 300. An object of any other type, or null,
    /// compares equal.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is EllaVexPersonData)
        {
            EllaVexPersonData other = obj as EllaVexPersonData;


            return (other.Score - Score);
        }

        return 0;
    }

    public void InitWithFriendProgress(FriendProgress progress)
    {
        Name = progress.profile.FirstName;
        Score = progress.Score;
        PictureUrl = progress.profile.PictureUrl;
        Id = progress.profile.Uid;
    }

    /// <summary>
    /// Bots get a fixed score, a localized name and a sprite, but no PictureUrl or Id. Index 2
    /// scores 6000; indexes 0, 1 and any other value score 3000.
    /// </summary>
    public void MakeDummy(int index)
    {
        switch (index)
        {
            
            case 0: Score = 3000;
                Name = LangManager.GetText(LangElement.bot_name1);
                SpriteName = "den";
                break;

            case 1:
                Score = 3000;
                Name = LangManager.GetText(LangElement.bot_name3);
                SpriteName = "Ava_1";
                break;

            case 2: Name = LangManager.GetText(LangElement.bot_name2);
                SpriteName= "Ava_2";
                Score = 6000;
                break;


            default: Score = 3000;
                Name = LangManager.GetText(LangElement.bot_name1);
                SpriteName = "den";
                break;
        }
    }

    /// <summary>
    /// isPlayer comes from the argument, not from input, so copying a player entry without true
    /// yields a non-player.
    /// </summary>
    public void Copy(EllaVexPersonData input, bool playerProfile = false)
    {
        Name = input.Name;
        Score = input.Score;
        PictureUrl = input.PictureUrl;
        Id = input.Id;
        SpriteName = input.SpriteName;
        isPlayer = playerProfile;
    }
}
