/*
 * Keeps one persistent manager that loads the static character definitions from a JSON data file
 * into a static dictionary keyed by id. It also holds the player's per-character state, keyed by
 * the same ids. Metas must be loaded before FromJSON runs, because each loaded character takes its
 * meta from that dictionary. Each later FromJSON compares unlocked tiers with the previous ones
 * and raises OnCharacterTierUnlock for every rise; the first load raises none.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterManager : MonoBehaviour {
  public delegate void CharacterManagerEvent( CharacterJaltaria character );
  public static event CharacterManagerEvent OnCharacterTierUnlock;

  public static CharacterManager Instance { get; protected set; }
  protected GameObject staticDataObject;

  public static Dictionary<int, CharacterMeta> masterCharacterMetaDict = new Dictionary<int, CharacterMeta>();

  /// <summary>
  /// -1 means nothing is selected yet, which SetSelectedCharacterById treats as needing a fallback.
  /// </summary>
  protected int selectedCharacterId = -1;
  public CharacterJaltaria SelectedCharacter {
    get {
      return characters[ selectedCharacterId ];
    }
    // Only an unlocked character found in characters changes the selection; any other value is
    // ignored without error. The analytics event is logged only when the id actually changes.
    set {
      foreach ( CharacterJaltaria character in characters.Values ) {
        if ( character == value && character.IsUnlocked ) {
          if ( selectedCharacterId != character.Meta.id ) {
            Analytics.LogAnalytic( "CharacterChange", "OldChar", selectedCharacterId.ToString(), "NewChar", character.Meta.id.ToString() );
            selectedCharacterId = character.Meta.id;
          }
        }
      }
    }
  }

  public Dictionary<int, CharacterJaltaria> characters = new Dictionary<int, CharacterJaltaria>();
  protected bool firstTime = true;

  public static void Create() {
    if ( Instance == null ) {
      GameObject staticDataObject = new GameObject( "CharacterManager" );
      Instance = staticDataObject.AddComponent<CharacterManager>();
      Instance.staticDataObject = staticDataObject;
      DontDestroyOnLoad( staticDataObject );
      // Must follow the assignment above, because each parsed meta is added as a component to
      // Instance.staticDataObject.
      LoadCharacterMetas();
    }
  }

  public void OnDestroy() {
    Instance = null;
  }

  /// <summary>
  /// When the file is not available yet, loading waits for StaticDataManager.OnDataReady. Removing
  /// the handler before adding it keeps it from being subscribed twice.
  /// </summary>
  private static void LoadCharacterMetas() {
    string jsonData = StaticDataManager.LoadDataFile( "CharacterDb.json" );
    if ( jsonData != null ) {
      LoadCharacterMetasFromString( jsonData );
    }
    else {
      StaticDataManager.OnDataReady -= LoadCharacterMetasCallback;
      StaticDataManager.OnDataReady += LoadCharacterMetasCallback;
    }
  }

  private static void LoadCharacterMetasCallback() {
    StaticDataManager.OnDataReady -= LoadCharacterMetasCallback;
    string jsonData = StaticDataManager.LoadDataFile( "CharacterDb.json" );
    if ( jsonData != null ) {
      LoadCharacterMetasFromString( jsonData );
    }
  }

  private static void LoadCharacterMetasFromString( string jsonData ) {
    // Rebuilds from scratch and reads only the children of a top-level "metas" key, in any case. A
    // repeated id makes Dictionary.Add throw.
    masterCharacterMetaDict.Clear();
    JSONObject json = new JSONObject( jsonData );
    for ( int i = 0; i < json.list.Count; ++i ) {
      string key = json.keys[i].ToLower();
      JSONObject value = json.list[i];

      if ( key == "metas" && value.type == JSONObject.Type.OBJECT ) {
        for ( int j = 0; j < value.list.Count; j++ ) {
          CharacterMeta meta = CharacterMeta.FromJSON( Instance.staticDataObject, value.list[j] );
          if ( meta != null ) {
            masterCharacterMetaDict.Add( meta.id, meta );
          }
        }
      }
    }

    StaticDataManager.SetDataLoadedFlag( "CharacterDb", true );
  }

  public static CharacterMeta GetCharacterMetaById( int id ) {
    CharacterMeta result;
    if ( masterCharacterMetaDict.TryGetValue( id, out result ) ) {
      return result;
    }

    return null;
  }

  /// <summary>
  /// characterId must be a key of characters. If that character is locked, the current selection
  /// stays while it is still unlocked. Otherwise the first unlocked entry in enumeration order is
  /// picked, and with none unlocked the id is unchanged.
  /// </summary>
  public void SetSelectedCharacterById( int characterId ) {
    if ( characters[ characterId ].IsUnlocked ) {
      selectedCharacterId = characterId;
    }
    else {
      //Select the first unlocked character
      if ( selectedCharacterId == -1 || !characters[ selectedCharacterId ].IsUnlocked ) {
        foreach ( KeyValuePair<int, CharacterJaltaria> kvp in characters ) {
          if ( kvp.Value.IsUnlocked ) {
            selectedCharacterId = kvp.Key;
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// Deactivates every BufGroup under globalBufInstance, inactive ones included. It then
  /// re-enables, for each unlocked character, the first group whose name matches that tier's mesh
  /// name, ignoring case; e.g. UnlockedTier 1 matches tier2MeshName.
  /// </summary>
  public void EnableGlobalBufs( Transform globalBufInstance ) {
    BufGroup[] bufGroups = globalBufInstance.GetComponentsInChildren<BufGroup>( true );
    if ( bufGroups != null && bufGroups.Length > 0 ) {
      foreach ( BufGroup group in bufGroups ) {
        group.gameObject.SetActive( false );
      }

      foreach ( CharacterJaltaria data in characters.Values ) {
        if ( data.UnlockedTier >= 0 ) {
          string globalBufGroupName = data.Meta.GetMeshName( data.UnlockedTier );
          foreach ( BufGroup group in bufGroups ) {
            if ( globalBufGroupName.ToLower() == group.name.ToLower() ) {
              group.gameObject.SetActive( true );
              break;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Entries are keyed by the meta id as a string, the form FromJSON parses back with int.TryParse.
  /// </summary>
  public JSONObject ToJSON() {
    JSONObject json = new JSONObject( JSONObject.Type.ARRAY );
    foreach ( CharacterJaltaria charData in characters.Values ) {
      json.AddField( charData.Meta.id.ToString(), charData.ToJSON() );
    }

    return json;
  }

  public IEnumerator FireUnlockEvents( List<CharacterJaltaria> tierUnlockEventChars ) {
    if ( tierUnlockEventChars != null ) {
      foreach ( CharacterJaltaria unlockChar in tierUnlockEventChars ) {
        if ( OnCharacterTierUnlock != null ) {
          OnCharacterTierUnlock( unlockChar );
        }
      }
    }

    yield return null;
  }

  /// <summary>
  /// Entries whose id was already present are updated in place and kept. Ids missing from json are
  /// dropped, and non-integer keys are skipped.
  /// </summary>
  public void FromJSON( JSONObject json ) {
    List<CharacterJaltaria> tierUnlockEventChars = new List<CharacterJaltaria>();

    if ( json.type == JSONObject.Type.OBJECT ) {
      Dictionary<int, CharacterJaltaria> prevChars = characters;
      characters = new Dictionary<int, CharacterJaltaria>();
      for ( int i = 0; i < json.list.Count; ++i ) {
        CharacterJaltaria newData = null;

        int id;
        if ( int.TryParse( json.keys[i], out id ) ) {
          // A new character starts from -1, so one arriving at tier 0 counts as an unlock; an
          // existing one going from 0 to 1 does too.
          int oldTier = -1;
          if ( prevChars != null ) {
            prevChars.TryGetValue( id, out newData );
          }

          if ( newData == null ) {
            newData = CharacterJaltaria.FromJSON( gameObject, json.list[i] );
          }
          else {
            oldTier = newData.UnlockedTier;
            newData.FromJSON( json.list[i] );
          }

          if ( oldTier < newData.UnlockedTier ) {
            tierUnlockEventChars.Add( newData );
          }

          //Copy the meta from the static dictionary to the character instance
          newData.Meta = masterCharacterMetaDict[id];

          characters.Add( id, newData );
        }
      }
    }

    // The first call only restores saved state, so unlocks found then are not announced.
    if ( !firstTime ) {
      StartCoroutine( FireUnlockEvents( tierUnlockEventChars ) );
    }

    firstTime = false;
  }
}
