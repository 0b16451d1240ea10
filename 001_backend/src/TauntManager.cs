/*
 * Tracks sent and received taunts, each living four seconds, and maps taunt text to emoticon
 * sprites and sounds. Update ticks lifetimes and the send cooldown with unscaled time, so a zero
 * timeScale does not freeze them, then drops expired taunts. CanSend allows a new taunt only when
 * the cooldown is over and fewer than MAX_CONSECUTIVE_TAUNTS sent taunts are alive. Taunt text
 * comes from PogsDatabase's per-slammer taunt list, and Start builds the text-keyed lookups from
 * the serialized Emoticons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public class TauntManager : MonoBehaviour
{
    public class Taunt
    {
        const float MAX_LIFETIME = 4f;

        string slammer;
        int id;
        float lifeTime;

        public Taunt(string slammerId, int tauntId)
        {
            slammer = slammerId;
            id = tauntId;
            lifeTime = MAX_LIFETIME;
        }

        public string SlammerId
        {
            get { return slammer; }
        }

        public int TauntId
        {
            get { return id; }
        }

        public bool Expired
        {
            get { return lifeTime <= 0; }
        }

        public void Update(float deltaTime)
        {
            lifeTime -= deltaTime;
        }

        public override string ToString()
        {
            return GetTauntText(slammer, id);
        }
    }

    const float TAUNT_COOLDOWN = 1f;
    const int MAX_CONSECUTIVE_TAUNTS = 1;

    public static TauntManager Instance;

    [Serializable]
    public struct Emoticon
    {
        public string Text;
        public Sprite Icon;
        public string SoundName;
    }
    
    [SerializeField] Emoticon[] Emoticons;

    Dictionary<string, Sprite> EmoticonLookup;
    Dictionary<string, string> EmoticonSoundLookUp;

    public List<Taunt> SentTaunts { get; private set; }
    public List<Taunt> ReceivedTaunts { get; private set; }
    float coolDown;

    public bool TauntFull { get { return SentTaunts.Count >= MAX_CONSECUTIVE_TAUNTS; } }

    /// <summary>
    /// With a cap of one, a sent taunt blocks sending for its whole four-second life. Sending at 0
    /// s arms a 1 s cooldown, but CanSend stays false until the taunt expires at 4 s.
    /// </summary>
    public bool CanSend { get { return coolDown <= 0 && SentTaunts.Count < MAX_CONSECUTIVE_TAUNTS; } }

    void Awake()
    {
        Instance = this;

        SentTaunts = new List<Taunt>();
        ReceivedTaunts = new List<Taunt>();
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Start()
    {
        EmoticonLookup = new Dictionary<string, Sprite>();
        EmoticonSoundLookUp = new Dictionary<string, string>();
        for (int i = 0; i < Emoticons.Length; ++i)
        {
            // Dictionary.Add throws if two emoticons share the same Text; entries without a sound
            // name get no sound mapping.
            EmoticonLookup.Add(Emoticons[i].Text, Emoticons[i].Icon);

            if(!string.IsNullOrEmpty(Emoticons[i].SoundName))
            {
                EmoticonSoundLookUp.Add(Emoticons[i].Text, Emoticons[i].SoundName);
            }
        }
    }

    void Update()
    {
        float dt = Time.unscaledDeltaTime;

        // cooldown countdown
        coolDown = coolDown <= 0 ? 0 : coolDown - dt;

        foreach (Taunt taunt in SentTaunts)
        {
            taunt.Update(dt);
        }

        foreach (Taunt taunt in ReceivedTaunts)
        {
            taunt.Update(dt);
        }

        // Expired taunts are removed after the loops, since a List cannot be modified while
        // foreach enumerates it.
        SentTaunts.RemoveAll(ExpiredTaunt);
        ReceivedTaunts.RemoveAll(ExpiredTaunt);
    }

    public void SendTaunt(string slammerId, int tauntId)
    {
        SentTaunts.Add(new Taunt(slammerId, tauntId));
        // Does not consult CanSend, so callers must check it. The cooldown is armed only when this
        // taunt is the only one alive.
        if (SentTaunts.Count == 1)
        {
            coolDown = TAUNT_COOLDOWN;
        }
        GameplayStats.Instance.SendTaunt(slammerId, tauntId);
        PlayEmoticonSound(slammerId, tauntId);
    }

    public void ReceiveTaunt(string slammerId, int tauntId)
    {
        // Received taunts have no cooldown or count limit.
        ReceivedTaunts.Add(new Taunt(slammerId, tauntId));
        GameplayStats.Instance.ReceiveTaunt(slammerId, tauntId);
        PlayEmoticonSound(slammerId, tauntId);
    }

    static bool ExpiredTaunt(Taunt taunt)
    {
        return taunt.Expired;
    }

    public override string ToString()
    {
        string log = "sent: ";
        string log2 = "received: ";
        foreach (Taunt taunt in SentTaunts)
        {
            log += taunt + " ";
        }
        foreach (Taunt taunt in ReceivedTaunts)
        {
            log2 += taunt + " ";
        }
        return String.Format("{0}\n{1}\ncooldown: {2}", log, log2, coolDown);
    }

    public static string GetTauntText(string slammerId, int tauntId)
    {
        // Throws if the slammer id is unknown or tauntId is outside its Taunts array.
        return PogsDatabase.Instance.SlammerDataLookup[slammerId].Taunts[tauntId];
    }

    public Sprite GetEmoticon(Taunt taunt)
    {
        return GetEmoticon(taunt.SlammerId, taunt.TauntId);
    }

    public Sprite GetEmoticon(string slammerId, int tauntId)
    {
        var tauntText = GetTauntText(slammerId, tauntId);
        // Returns null when no emoticon is configured for this text.
        return !EmoticonLookup.ContainsKey(tauntText) ? null : EmoticonLookup[tauntText];
    }

    public void PlayEmoticonSound(string slammerId, int tauntId)
    {
        var tauntText = GetTauntText(slammerId, tauntId);
        PlayEmoticonSound(tauntText);
    }

    public void PlayEmoticonSound(string tauntText)
    {
        if (SoundManager.Instance == null)
        {
            return;
        }

        if (String.IsNullOrEmpty(tauntText))
        {
            Debug.LogError("Taunt text cannot be null or empty!");
            return;
        }

        if (!EmoticonSoundLookUp.ContainsKey(tauntText))
        {
            Debug.Log("No emoticon sound: " + tauntText);
            return;
        }

        var soundFileName = EmoticonSoundLookUp[tauntText];
        SoundManager.Instance.Play(soundFileName);
    }
}
