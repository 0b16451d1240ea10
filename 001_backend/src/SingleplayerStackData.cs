using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Per-level counts of pogs per rarity slot, taken from backend global data or from a fixed mock
/// table.
/// </summary>
public class SingleplayerStackData : MonoBehaviour  {

  [Serializable]
  public struct StackData
  {
    public int Level;
    /// <summary>
    /// Index i is rarity slot i and the length is ChanceData.Length. Slots 0 to 6 are always
    /// written, so ChanceData needs at least 7 entries.
    /// </summary>
    public int[] PogsCount;
  }

  public static SingleplayerStackData Instance;
  public bool IsDataLoaded { get; private set; }

  public float[] ChanceData;
  public bool DisableBackendConnection;

  private List<StackData> stackDataPerLevel;

  void Awake ()
  {
    Instance = this;
    stackDataPerLevel = new List<StackData>();
  }

  void Start ()
  {
    // single player disable backend connection, or backend data is null
    if((DisableBackendConnection || backend.GlobalDataManager.Data == null) ){
        LoadMockData();
    }else{
        StartCoroutine(LoadDataRoutine());
    }
  }

    private System.Collections.IEnumerator LoadDataRoutine(){
        // Backend stack data is read only after PogsDatabase has loaded, polled every 0.5 s.
        while(!PogsDatabase.Instance.IsDataLoaded)
        {
            yield return new WaitForSeconds(0.5f);
        }
      
        LoadData();
    }

  void OnDestroy()
  {
    Instance = null;
  }

    void LoadMockData(){
        // load count of pog array size
        int arraySize = ChanceData.Length;

        stackDataPerLevel.Clear();
        // The mock builds 50 levels, each with 5+4+3+3+2+2+1 = 20 pogs.
        for(int i = 1; i <= 50; i++)
        {
            StackData data = new StackData();
            data.Level = i;
            
            data.PogsCount = new int[arraySize];
            data.PogsCount[0] = 5;
            data.PogsCount[1] = 4;
            data.PogsCount[2] = 3;
            data.PogsCount[3] = 3;
            data.PogsCount[4] = 2;
            data.PogsCount[5] = 2;
            data.PogsCount[6] = 1;

            stackDataPerLevel.Add(data);
        }
        
        IsDataLoaded = true;
    }
    void LoadData(){
    // load count of pog array size
    int arraySize = ChanceData.Length;

    stackDataPerLevel.Clear();

    backend.GlobalData.SinglePlayer[] singlePlayers = backend.GlobalDataManager.Data.SinglePlayers;

    foreach (backend.GlobalData.SinglePlayer singlePlayer in singlePlayers) {
      StackData data = new StackData ();
      data.Level = singlePlayer.level;

      data.PogsCount = new int[arraySize];
      data.PogsCount [0] = singlePlayer.cap_r1;
      data.PogsCount [1] = singlePlayer.cap_r2;
      data.PogsCount [2] = singlePlayer.cap_r3;
      data.PogsCount [3] = singlePlayer.cap_r4;
      data.PogsCount [4] = singlePlayer.cap_r5;
      data.PogsCount [5] = singlePlayer.cap_r6;
      data.PogsCount [6] = singlePlayer.cap_r7;

      stackDataPerLevel.Add (data);
    }

    IsDataLoaded = true;
  }

  /// <summary>
  /// Levels beyond the last entry clamp to it; for example, mock level 60 is read as level 50 and
  /// returns 20. Level must be at least 1 and data must be loaded.
  /// </summary>
  public int GetPogsCount(int level)
  {
    if(level > stackDataPerLevel.Count)
    {
      level = stackDataPerLevel.Count;
    }

    StackData stackData = stackDataPerLevel[level - 1];

    int count = 0;
    foreach(int pogCount in stackData.PogsCount)
    {
      count += pogCount;
    }

    return count;
  }

  // return list of pog rarities and amount to spawn for certain level based on data in backend
  public IEnumerable<int> PogsRarityToSpawn(int level)
  {
    if(level > stackDataPerLevel.Count)
    {
      level = stackDataPerLevel.Count;
    }

    StackData stackData = stackDataPerLevel[level - 1];

    int arraySize = ChanceData.Length;
    // Walks from the highest slot down. Each pog keeps slot i if the first roll is at most
    // ChanceData[i]. Otherwise an independent second roll against ChanceData[i]+ChanceData[i-1]
    // drops it one slot, else two, never below slot 0. With 20 and 30, that gives 20%, 40% and 40%.
    for(int i = arraySize - 1; i >= 0; i --)
    {
      int rarePogCount = stackData.PogsCount[i];
      for(int pogCounter = 0; pogCounter < rarePogCount; pogCounter ++)
      {
        int rarity;
        if(UnityEngine.Random.Range(0f, 100f) <= ChanceData[i])
        {
          rarity = i;
        }
        else if(i > 0 && UnityEngine.Random.Range(0f, 100f) <= ChanceData[i] + ChanceData[i - 1])
        {
          rarity = i - 1;
        }
        else
        {
          rarity = Math.Max(i - 2, 0);
        }
        // Yielded rarities are 1-based.
        yield return rarity + 1;
      }
    }

  }
}
