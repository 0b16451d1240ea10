/*
 * Keeps the lookup tables for sets, pogs, slammers and tags, and answers queries about them. Awake
 * creates empty tables and publishes the static Instance. Start fills the tables either from
 * hard-coded mock data or from GlobalDataManager.Data, then sets IsDataLoaded. The real load must
 * run sets, then slammers, then caps, because slammers and caps attach themselves to sets that
 * already exist. The texture coroutines turn pog or slammer ids into asset paths through their
 * set's bundle id and hand the loading to AssetBundleManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

using backend;

public class PogsDatabase : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before Awake runs and after
	/// destruction.
	/// </summary>
	public static PogsDatabase Instance;

	public bool IsDataLoaded { get; private set; }
	public Dictionary<string, SetData> SetDataLookup;
	public Dictionary<string, PogData> PogDataLookup;
	public Dictionary<string, SlammerData> SlammerDataLookup;
	public Dictionary<string, TagData> TagDataLookup;

	/// <summary>
	/// Index rarity-1 holds the colour for that rarity, and the array length also defines
	/// MaxRarity, so rarities are expected to run from 1 to Length.
	/// </summary>
	public Color[] RarityColors;
	public Color DefaultRarityColor;
	public string DefaultSlammerId = "0";

	private const string ASSET_BUNDLE_BASE_PATH = "assets/resources/caps/";
	private const string RESOURCE_BASE_PATH = "caps/";

	public int MaxRarity
	{
		get { return RarityColors.Length; }
	}
	public bool DisableBackendConnection;

	/// <summary>
	/// The tables are created here so they exist before Start loads into them. If a second instance
	/// wakes, it replaces Instance.
	/// </summary>
	void Awake()
	{
		Instance = this;

		SetDataLookup = new Dictionary<string, SetData>();
		PogDataLookup = new Dictionary<string, PogData>();
		SlammerDataLookup = new Dictionary<string, SlammerData>();
		TagDataLookup = new Dictionary<string, TagData>();
	}

	void Start()
	{
		// IsDataLoaded is set here for the mock path because LoadMockData does not set it, while
		// LoadData sets it itself.
		if (DisableBackendConnection || GlobalDataManager.Data == null)
		{
			LoadMockData();
			IsDataLoaded = true;
			return;
		}

		LoadData ();
	}

	void OnDestroy()
	{
		Instance = null;
	}

	#region Pog Attributes
	/// <summary>
	/// Random.Range with int arguments excludes the maximum, so with the 24 mock pogs the index
	/// falls in 0..23. The method then walks the dictionary's enumeration order to that position.
	/// An empty table gives Range(0,0) = 0 and no loop pass, so it returns null.
	/// </summary>
	public string GetRandomPog()
	{
		var index = UnityEngine.Random.Range(0, PogDataLookup.Count);

		int counter = 0;

		foreach (var key in PogDataLookup)
		{
			if (counter == index)
				return key.Key;

			++counter;
		}

		return null;
	}

	/// <summary>
	/// Makes two passes: the first counts pogs of the requested rarity, and the second returns the
	/// index-th match in enumeration order. In the mock data, rarity 4 matches PogP and PogQ, so
	/// the index is 0 or 1. If nothing matches, the count is 0 and the result is null.
	/// </summary>
	public string GetRandomPog(int rarity)
	{
		int counter = 0;

		foreach (var key in PogDataLookup)
		{
			var pogData = key.Value;

			if (pogData.Rarity == rarity)
				++counter;
		}

		var index = UnityEngine.Random.Range(0, counter);

		counter = 0;

		foreach (var key in PogDataLookup)
		{
			var pogData = key.Value;

			if (pogData.Rarity != rarity)
				continue;

			if (counter == index)
				return key.Key;

			++counter;
		}

		return null;
	}

	/// <summary>
	/// Does the same two-pass pick, limited to the set's own Pogs list. It needs a known set id, a
	/// non-null Pogs list and pog ids that all exist in PogDataLookup, otherwise the indexers or
	/// the foreach throw. For example, mock SetB with rarity 6 holds PogT, PogU and PogV, giving an
	/// index of 0..2. Mock SetA with rarity 2 returns null.
	/// </summary>
	public string GetRandomPog(string setId, int rarity)
	{
		int counter = 0;

		var setData = SetDataLookup[setId];
		foreach (var pogId in setData.Pogs)
		{
			var pogData = PogDataLookup[pogId];
			if (pogData.Rarity == rarity)
				++counter;
		}

		var index = UnityEngine.Random.Range(0, counter);

		counter = 0;

		foreach (var pogId in setData.Pogs)
		{
			var pogData = PogDataLookup[pogId];
			if (pogData.Rarity != rarity)
				continue;

			if (counter == index)
				return pogData.Id;

			++counter;
		}

		return null;
	}

	/// <summary>
	/// The attribute getters fall back to 0 or an empty string for unknown ids instead of throwing.
	/// </summary>
	public int GetPogValue(string pogId)
	{
		return PogDataLookup.ContainsKey(pogId) ? PogDataLookup[pogId].CoinValue : 0;
	}

	public int GetPogExp(string pogId)
	{
		return PogDataLookup.ContainsKey(pogId) ? PogDataLookup[pogId].ExpValue : 0;
	}

	public int GetPogRarity(string pogId)
	{
		return PogDataLookup.ContainsKey(pogId) ? PogDataLookup[pogId].Rarity : 0;
	}

	public string GetPogName(string pogId)
	{
		return PogDataLookup.ContainsKey(pogId) ? PogDataLookup[pogId].Name : string.Empty;
	}
	#endregion

	#region Slammer Attributes
	/// <summary>
	/// An unknown slammer gets a multiplier of 1, which leaves any value it scales unchanged.
	/// </summary>
	public float GetSlammerBonusMultiplier(string slammerId)
	{
		return SlammerDataLookup.ContainsKey(slammerId) ? SlammerDataLookup[slammerId].BonusMultiplier : 1f;
	}

	public string GetSlammerName(string slammerId)
	{
		return SlammerDataLookup.ContainsKey(slammerId) ? SlammerDataLookup[slammerId].Name : string.Empty;
	}
	#endregion

	[Obsolete]
	public string GetArtworkTexturePathFromPogId(string pogId, out string fxTexturePath)
	{
		var pogData = PogDataLookup[pogId];
		return GetArtworkTexturePath(pogData.Artwork, pogData.Effect, out fxTexturePath);
	}

	[Obsolete]
	public string GetArtworkTexturePath(string artwork, string material, out string fxTexturePath)
	{
		var path = "/Caps/" + artwork;
		var texturePath = "jar:file://" + Application.dataPath + "!/assets" + path;

		fxTexturePath = null;

		return texturePath;
	}

	/// <summary>
	/// When the material name contains "_FX", the effect texture path is the artwork path with
	/// ".png" replaced by "_FX.png", so ".../Caps/x.png" becomes ".../Caps/x_FX.png".
	/// String.Replace changes every ".png" occurrence in the path.
	/// </summary>
	[Obsolete]
	public string GetSlammerArtworkTexturesPath(string artwork, string material, string normalMap, out string fxTexturePath, out string normalMapTexturePath)
	{
		var baseLocalPath = "jar:file://" + Application.dataPath + "!/assets";
		var texturePath = baseLocalPath + "/Caps/" + artwork;
		normalMapTexturePath = baseLocalPath + "/Caps/" + normalMap;

		fxTexturePath = null;

		if (material != null && material.Contains("_FX"))
		{
			fxTexturePath = texturePath.Replace(".png", "_FX.png");
		}

		return texturePath;
	}

	/// <summary>
	/// The Get* bundle lookups throw KeyNotFoundException for an unknown pog, slammer or set id.
	/// </summary>
	public string GetBundleIdForPog(string pogId)
	{
		var pogData = PogDataLookup[pogId];
		return GetBundleIdForSet(pogData.Set);
	}

	public string GetBundleIdForSlammer(string slammerId)
	{
		var slammerData = SlammerDataLookup[slammerId];
		return GetBundleIdForSet(slammerData.Set);
	}
	/// <summary>
	/// Only the set lookup is tolerant: an unknown set gives null, but an unknown slammer id still
	/// throws at the slammer indexer.
	/// </summary>
	public string TryGetBundleIdForSlammer(string slammerId)
	{
		var slammerData = SlammerDataLookup[slammerId];
		return TryGetBundleIdForSet(slammerData.Set);
	}

	public string GetBundleIdForSet(string setId)
	{
		return SetDataLookup[setId].BundleId;
	}

	public string TryGetBundleIdForSet(string setId)
	{
		return SetDataLookup.ContainsKey(setId) ? SetDataLookup[setId].BundleId : null;
	}

	/// <summary>
	/// Yields the AssetBundleManager load, so the texture arrives through OnTextureLoaded rather
	/// than as a return value. The pog id and its set must both be known, or the lookups throw
	/// before anything loads.
	/// </summary>
	public IEnumerator GetPogArtworkTexturesFromBundle(string pogId, UnityAction<UnityEngine.Texture> OnTextureLoaded)
	{
		var pogData = PogDataLookup[pogId];

		var texturePath = GetAssetPath(pogData.Artwork, GetBundleIdForPog(pogId));
		yield return AssetBundleManager.Instance.LoadAssetByName<UnityEngine.Texture>(texturePath, OnTextureLoaded);
	}

	public IEnumerator GetSlammerArtworkTextureFromBundle(string slammerId, UnityAction<UnityEngine.Texture> OnTextureLoaded)
	{
		var slammerData = SlammerDataLookup[slammerId];

		var texturePath = GetAssetPath(slammerData.Artwork, GetBundleIdForSlammer(slammerId));
		yield return AssetBundleManager.Instance.LoadAssetByName<UnityEngine.Texture>(texturePath, OnTextureLoaded);
	}

	public IEnumerator GetSlammerNormalMapTextureFromBundle(string slammerId, UnityAction<UnityEngine.Texture> OnTextureLoaded)
	{
		var slammerData = SlammerDataLookup[slammerId];

		var texturePath = GetAssetPath(slammerData.NormalMap, GetBundleIdForSlammer(slammerId));
		yield return AssetBundleManager.Instance.LoadAssetByName<UnityEngine.Texture>(texturePath, OnTextureLoaded);
	}

	/// <summary>
	/// A "local" bundle drops the folder and extension, so "x.png" becomes "caps/x". Any other
	/// bundle keeps the full name, giving "assets/resources/caps/x.png". The base paths end in '/',
	/// so Path.Combine adds no further separator.
	/// </summary>
	string GetAssetPath(string assetName, string bundleId)
	{
		if (bundleId == "local") {
			var fileNameWithoutExtension = Path.GetFileNameWithoutExtension (assetName);
			return Path.Combine (RESOURCE_BASE_PATH, fileNameWithoutExtension);
		}

		return Path.Combine (ASSET_BUNDLE_BASE_PATH, assetName);
	}

	/// <summary>
	/// Rarity 1 maps to RarityColors[0]. Rarity 0, negative values or anything above the array
	/// length get DefaultRarityColor.
	/// </summary>
	public Color GetColorFromRarity(int rarity)
	{
		if (rarity >= 1 && rarity - 1 < RarityColors.Length)
			return RarityColors[rarity - 1];

		return DefaultRarityColor;
	}

	/// <summary>
	/// An unknown id falls back to the first slammer in enumeration order, and to
	/// default(SlammerData) when the table is empty.
	/// </summary>
	public SlammerData GetSlammerFromId(string slammerId)
	{
		if (SlammerDataLookup.ContainsKey(slammerId))
			return SlammerDataLookup[slammerId];

		foreach (var key in SlammerDataLookup)
			return key.Value;

		return default(SlammerData);
	}

	/// <summary>
	/// Slot i holds the user's count for rarity i+1, so the array has one entry per colour in
	/// RarityColors.
	/// </summary>
	public int[] GetPogsAmountFromUser(User user)
	{
		var amountPerRarity = new int[MaxRarity];

		for (int i = 0; i < MaxRarity; i++)
			amountPerRarity[i] = user.GetAmountOfCapsByRarity(i + 1);

		return amountPerRarity;
	}

	/// <summary>
	/// Builds two sets of twelve pogs, each with one slammer. Set A is all rarity 1, and set B
	/// spans rarities 1 to 7, with coin and exp values rising with rarity. No BundleId or tags are
	/// assigned, so TagDataLookup stays empty in this mode.
	/// </summary>
	void LoadMockData()
	{
		var setA = new SetData()
		{
			Id = "SetA",
			Name = "Set A",
			Tier = 1
		};
		var setB = new SetData()
		{
			Id = "SetB",
			Name = "Set B",
			Tier = 1
		};

		var pogA = new PogData()
		{
			Id = "PogA",
			Set = "SetA",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "StreetMonster_01.png"
		};
		var pogB = new PogData()
		{
			Id = "PogB",
			Set = "SetA",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "StreetMonster_02.png"
		};
		var pogC = new PogData()
		{
			Id = "PogC",
			Set = "SetA",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "StreetMonster_03.png"
		};
		var pogD = new PogData()
		{
			Id = "PogD",
			Set = "SetA",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "StreetMonster_04.png"
		};
		var pogE = new PogData()
		{
			Id = "PogE",
			Set = "SetA",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "StreetMonster_05.png"
		};
		var pogF = new PogData()
		{
			Id = "PogF",
			Set = "SetA",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "StreetMonster_06.png"
		};
		var pogG = new PogData()
		{
			Id = "PogG",
			Set = "SetA",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "StreetMonster_07.png"
		};
		var pogH = new PogData()
		{
			Id = "PogH",
			Set = "SetA",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "StreetMonster_08.png"
		};
		var pogI = new PogData()
		{
			Id = "PogI",
			Set = "SetA",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "StreetMonster_09.png"
		};
		var pogJ = new PogData()
		{
			Id = "PogJ",
			Set = "SetA",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "StreetMonster_10.png"
		};
		var pogK = new PogData()
		{
			Id = "PogK",
			Set = "SetA",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "StreetMonster_11.png"
		};
		var pogL = new PogData()
		{
			Id = "PogL",
			Set = "SetA",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "StreetMonster_12.png"
		};

		var pogM = new PogData()
		{
			Id = "PogM",
			Set = "SetB",
			Rarity = 1,
			CoinValue = 1,
			ExpValue = 1,
			Effect = "PogFrontside",
			Artwork = "FoodOfTheDead_01.png"
		};
		var pogN = new PogData()
		{
			Id = "PogN",
			Set = "SetB",
			Rarity = 2,
			CoinValue = 2,
			ExpValue = 3,
			Effect = "PogFrontside",
			Artwork = "FoodOfTheDead_02.png"
		};
		var pogO = new PogData()
		{
			Id = "PogO",
			Set = "SetB",
			Rarity = 3,
			CoinValue = 4,
			ExpValue = 8,
			Effect = "PogFrontside",
			Artwork = "FoodOfTheDead_03.png"
		};
		var pogP = new PogData()
		{
			Id = "PogP",
			Set = "SetB",
			Rarity = 4,
			CoinValue = 6,
			ExpValue = 15,
			Effect = "PogFrontside",
			Artwork = "FoodOfTheDead_04.png"
		};
		var pogQ = new PogData()
		{
			Id = "PogQ",
			Set = "SetB",
			Rarity = 4,
			CoinValue = 6,
			ExpValue = 15,
			Effect = "PogFrontside",
			Artwork = "FoodOfTheDead_05.png"
		};
		var pogR = new PogData()
		{
			Id = "PogR",
			Set = "SetB",
			Rarity = 5,
			CoinValue = 9,
			ExpValue = 25,
			Effect = "PogFrontside",
			Artwork = "FoodOfTheDead_06.png"
		};
		var pogS = new PogData()
		{
			Id = "PogS",
			Set = "SetB",
			Rarity = 5,
			CoinValue = 9,
			ExpValue = 25,
			Effect = "PogFrontside",
			Artwork = "FoodOfTheDead_07.png"
		};
		var pogT = new PogData()
		{
			Id = "PogT",
			Set = "SetB",
			Rarity = 6,
			CoinValue = 12,
			ExpValue = 40,
			Effect = "PogFrontside",
			Artwork = "FoodOfTheDead_08.png"
		};
		var pogU = new PogData()
		{
			Id = "PogU",
			Set = "SetB",
			Rarity = 6,
			CoinValue = 12,
			ExpValue = 40,
			Effect = "PogFronside_FX_Toxic",
			Artwork = "FoodOfTheDead_09.png"
		};
		var pogV = new PogData()
		{
			Id = "PogV",
			Set = "SetB",
			Rarity = 6,
			CoinValue = 12,
			ExpValue = 40,
			Effect = "PogFrontside",
			Artwork = "FoodOfTheDead_10.png"
		};
		var pogW = new PogData()
		{
			Id = "PogW",
			Set = "SetB",
			Rarity = 7,
			CoinValue = 15,
			ExpValue = 60,
			Effect = "PogFrontside",
			Artwork = "FoodOfTheDead_11.png"
		};
		var pogX = new PogData()
		{
			Id = "PogX",
			Set = "SetB",
			Rarity = 7,
			CoinValue = 15,
			ExpValue = 60,
			Effect = "PogFrontside",
			Artwork = "FoodOfTheDead_12.png"
		};

		var slammerA = new SlammerData()
		{
			Id = "SlammerA",
			Set = "SetA",
			Prefab = "SlammerA",
			Artwork = "StreetMonster_Slammer.png",
			Effect = string.Empty,
			NormalMap = "StreetMonster_Normal.png",
			BonusMultiplier = 1f,
			Taunts = new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z" }
		};
		var slammerB = new SlammerData()
		{
			Id = "SlammerB",
			Set = "SetB",
			Prefab = "SlammerA",
			Artwork = "FoodOfTheDead_Slammer.png",
			Effect = string.Empty,
			NormalMap = "FoodOfTheDead_Normal.png",
			BonusMultiplier = 1f,
			Taunts = new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z" }
		};

		// Set membership is filled in after every pog and slammer exists, so their ids can be
		// referenced.
		setA.Pogs = new List<string>() { pogA.Id, pogB.Id, pogC.Id, pogD.Id, pogE.Id, pogF.Id, pogG.Id, pogH.Id, pogI.Id, pogJ.Id, pogK.Id, pogL.Id };
		setA.SlammerId = slammerA.Id;
		setB.Pogs = new List<string>() { pogM.Id, pogN.Id, pogO.Id, pogP.Id, pogQ.Id, pogR.Id, pogS.Id, pogT.Id, pogU.Id, pogV.Id, pogW.Id, pogX.Id };
		setB.SlammerId = slammerB.Id;

		SetDataLookup.Add(setA.Id, setA);
		SetDataLookup.Add(setB.Id, setB);

		PogDataLookup.Add(pogA.Id, pogA);
		PogDataLookup.Add(pogB.Id, pogB);
		PogDataLookup.Add(pogC.Id, pogC);
		PogDataLookup.Add(pogD.Id, pogD);
		PogDataLookup.Add(pogE.Id, pogE);
		PogDataLookup.Add(pogF.Id, pogF);
		PogDataLookup.Add(pogG.Id, pogG);
		PogDataLookup.Add(pogH.Id, pogH);
		PogDataLookup.Add(pogI.Id, pogI);
		PogDataLookup.Add(pogJ.Id, pogJ);
		PogDataLookup.Add(pogK.Id, pogK);
		PogDataLookup.Add(pogL.Id, pogL);

		PogDataLookup.Add(pogM.Id, pogM);
		PogDataLookup.Add(pogN.Id, pogN);
		PogDataLookup.Add(pogO.Id, pogO);
		PogDataLookup.Add(pogP.Id, pogP);
		PogDataLookup.Add(pogQ.Id, pogQ);
		PogDataLookup.Add(pogR.Id, pogR);
		PogDataLookup.Add(pogS.Id, pogS);
		PogDataLookup.Add(pogT.Id, pogT);
		PogDataLookup.Add(pogU.Id, pogU);
		PogDataLookup.Add(pogV.Id, pogV);
		PogDataLookup.Add(pogW.Id, pogW);
		PogDataLookup.Add(pogX.Id, pogX);

		SlammerDataLookup.Add(slammerA.Id, slammerA);
		SlammerDataLookup.Add(slammerB.Id, slammerB);
	}

	/// <summary>
	/// This order matters: LoadSlammers and LoadCaps index SetDataLookup, so the sets must be
	/// loaded first. Running it a second time without clearing the tables throws on the first
	/// duplicate Add.
	/// </summary>
	public void LoadData()
	{
		LoadSets();
		LoadSlammers();
		LoadCaps();
		IsDataLoaded = true;
	}

	/// <summary>
	/// SlammerId and Pogs are left null for LoadSlammers and LoadCaps to fill in. A repeated set_id
	/// makes Dictionary.Add throw ArgumentException.
	/// </summary>
	void LoadSets()
	{
		foreach (var set in GlobalDataManager.Data.Sets)
		{
			var setData = new SetData()
			{
				Id = set.set_id.ToString(),
				Tier = set.tier,
				Name = set.set_name,
				BundleId = set.bundle_id,
				SlammerId = null,
				Pogs = null
			};

			SetDataLookup.Add(setData.Id, setData);
		}
	}

	/// <summary>
	/// Empty prefab and material strings are turned into null, and the taunt texts are copied
	/// element by element into a new array. If emo_texts is null, this throws.
	/// </summary>
	void LoadSlammers()
	{
		foreach (var slammer in GlobalDataManager.Data.Slammers)
		{
			var slammerData = new SlammerData()
			{
				Id = slammer.slammer_id.ToString(),
				Name = slammer.slammer_name,
				Set = slammer.set_id.ToString(),
				Prefab = slammer.slammer_prefab,
				Effect = slammer.material,
				BonusMultiplier = slammer.coin_bonus_mult,
				Artwork = slammer.texture,
				NormalMap = slammer.normal_map_texture,
				Taunts = new string[slammer.emo_texts.Length]
			};

			if (string.IsNullOrEmpty(slammerData.Prefab))
				slammerData.Prefab = null;

			if (string.IsNullOrEmpty(slammerData.Effect))
				slammerData.Effect = null;

			for (var i = 0; i < slammer.emo_texts.Length; i++)
				slammerData.Taunts[i] = slammer.emo_texts[i];

			SlammerDataLookup.Add(slammerData.Id, slammerData);

			// Links the set to this slammer only when that set was loaded. If several slammers
			// name the same set, the last one processed stays linked. The write-back stores the
			// changed set entry in the table.
			if (!string.IsNullOrEmpty(slammerData.Set) && SetDataLookup.ContainsKey(slammerData.Set))
			{
				var setData = SetDataLookup[slammerData.Set];
				setData.SlammerId = slammerData.Id;
				SetDataLookup[slammerData.Set] = setData;
			}
		}
	}

	/// <summary>
	/// Each cap becomes a PogData entry, is indexed under each of its tags and is appended to its
	/// set's Pogs list.
	/// </summary>
	void LoadCaps()
	{
		//	Record cap, set and tag data
		foreach (var cap in GlobalDataManager.Data.Caps)
		{
			// A cap with an override value of zero or less takes cap_value from the first rarity
			// row with the same rarity. For example, a rarity-3 cap with ovr_value 0 takes the
			// rarity-3 row's cap_value. With no matching row, CoinValue stays at or below zero.
			var pogData = new PogData()
			{
				Id = cap.cap_id.ToString(),
				Name = cap.cap_name,
				Set = cap.set_id.ToString(),
				Number = cap.set_order,
				Rarity = cap.rarity,
				CostTier = cap.ovr_cost_tier,
				Artwork = cap.texture_front,
				Effect = cap.material_front,
				CoinValue = cap.ovr_value,
				BuyValue = cap.ovr_cbv,
				SellValue = cap.ovr_csv
			};

			//	If the pog has an override value of 0
			if (pogData.CoinValue <= 0)
			{
				//	Find the rarity value
				for (int i = 0; i < GlobalDataManager.Data.Rarities.Length; i++)
				{
					//	Must be the right rarity
					if (pogData.Rarity != GlobalDataManager.Data.Rarities[i].rarity)
						continue;

					//	Assign the coin value
					pogData.CoinValue = GlobalDataManager.Data.Rarities[i].cap_value;
					break;
				}
			}

			// Exp has no per-cap override and always comes from the first matching rarity row.
			// With no matching row, it keeps the default left by the initializer.
			for (int i = 0; i < GlobalDataManager.Data.Rarities.Length; i++)
			{
				//	Must be the right rarity
				if (pogData.Rarity != GlobalDataManager.Data.Rarities[i].rarity)
					continue;

				//	Assign the cap exp value
				pogData.ExpValue = GlobalDataManager.Data.Rarities[i].xp_value;
				break;
			}

			//	Add to the lookup
			PogDataLookup.Add(pogData.Id, pogData);

			//	For each tag relate it back to the list
			foreach (var tag in cap.tags)
			{
				// Tag entries are created the first time a tag appears. Their Pogs list is one
				// shared object, so adding to it through the local copy updates the stored entry
				// without a write-back.
				TagData tagData;
				if (!TagDataLookup.ContainsKey(tag))
				{
					tagData = new TagData()
					{
						Tag = tag,
						Pogs = new List<string>()
					};

					TagDataLookup.Add(tag, tagData);
				}

				//	Assign the tag to its lookup
				tagData = TagDataLookup[tag];
				// A cap listing the same tag twice is added to that tag's list twice.
				tagData.Pogs.Add(pogData.Id);
			}
			{
				//	Grab the set
				var setData = SetDataLookup[pogData.Set];

				// The cap's set must already be in SetDataLookup, or the indexer above throws. A
				// set's list is created on its first cap, and the Contains check stops repeats in
				// the list.
				if (setData.Pogs == null)
					setData.Pogs = new List<string>();

				//	Pog must not already exist in list
				if (!setData.Pogs.Contains(pogData.Id))
					setData.Pogs.Add(pogData.Id);

				SetDataLookup[pogData.Set] = setData;
			}
		}
	}
}
