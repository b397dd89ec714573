/*
 * Describes one character: its tier meshes, icon, unlock requirements and costs, default
 * equipment, localisation keys and per-tier stats. Each instance is a component created and filled
 * by FromJSON from the static data. The per-tier getters take a 0-based tier and fall back to tier
 * one for values outside 0 to 2. The spawn methods resolve a tier's mesh name and instantiate that
 * prefab from asset bundles. SpawnMeshForPlayer then attaches the result under the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterMeta : MonoBehaviour, System.IComparable {
  public int id;
  public int sortIndex;
  public string characterName;
  public string characterNameKey = string.Empty;
  public string characterDescriptionKey = string.Empty;
  protected Animator meshPrefab;
  protected int currentMeshPrefabTier = -1;
  /// <summary>
  /// Resolved from masterCharacterIconList as soon as FromJSON reads the icon key.
  /// </summary>
  protected Sprite icon;

  [HideInInspector]
  public string tier1MeshName;
  [HideInInspector]
  public string tier2MeshName;
  [HideInInspector]
  public string tier3MeshName;
  [HideInInspector]
  public string iconName;
  /// <summary>
  /// Optional store-specific meshes; GetMeshName falls back to the regular tier mesh when these are
  /// null or empty.
  /// </summary>
  protected string tier1StoreMeshName;
  protected string tier2StoreMeshName;
  protected string tier3StoreMeshName;
  public string tier1GlobalDescriptionKey = string.Empty;
  public string tier2GlobalDescriptionKey = string.Empty;
  public string tier3GlobalDescriptionKey = string.Empty;
  public string tier1SpecialDescriptionKey = string.Empty;
  public string tier2SpecialDescriptionKey = string.Empty;
  public string tier3SpecialDescriptionKey = string.Empty;

  public int[] tier1DefaultEquippedIds;
  public int[] tier2DefaultEquippedIds;
  public int[] tier3DefaultEquippedIds;

  public StatCharacterJaltaria tier1StatCharacter;
  public StatCharacterJaltaria tier2StatCharacter;
  public StatCharacterJaltaria tier3StatCharacter;
  /// <summary>
  /// Raw stats blocks kept exactly as read from JSON; they are applied to a StatCharacterJaltaria
  /// only through CopyStatsTo.
  /// </summary>
  protected JSONObject t1Stats;
  protected JSONObject t2Stats;
  protected JSONObject t3Stats;

  /// <summary>
  /// These defaults stay in effect when the JSON omits the matching key, since FromJSON only
  /// overwrites keys it finds.
  /// </summary>
  public int characterCardItemId = 70001;
  public int tier1UnlockRequirement = 10;
  public int tier2UnlockRequirement = 20;
  public int tier3UnlockRequirement = 50;
  public int tier1UnlockCost = 1000;
  public int tier2UnlockCost = 2000;
  public int tier3UnlockCost = 5000;
  public int unarmedWeaponItemId = 501;
  /// <summary>
  /// Must be assigned before any meta parses an icon key, because FromJSON looks the sprite up
  /// immediately.
  /// </summary>
  public static Sprite[] masterCharacterIconList;
  public Vector3 meshMenuOffset = Vector3.zero;
  public Vector3 meshMenuRotation = Vector3.zero;
  public Vector3 meshMenuScale = new Vector3( 1.0f, 1.0f, 1.0f );

  /// <summary>
  /// Linear search by sprite name; the first match wins, and null is returned when nothing matches.
  /// </summary>
  public static Sprite GetCharacterIconByName( string name ) {
    Sprite sprite = null;
    foreach ( Sprite iconName in masterCharacterIconList ) {
      if ( iconName.name == name ) {
        sprite = iconName;
        break;
      }
    }

    return sprite;
  }

  public Sprite Icon {
    get {
      return icon;
    }
  }

  /// <summary>
  /// Orders metas by sortIndex so lists of them can be sorted; an argument that is not a
  /// CharacterMeta compares as equal.
  /// </summary>
  public int CompareTo( object obj ) {
    int result = 0;
    if ( obj is CharacterMeta ) {
      result = sortIndex.CompareTo( ( obj as CharacterMeta ).sortIndex );
    }

    return result;
  }

  /// <summary>
  /// Tier is 0-based: 0, 1 and 2 select the tier1, tier2 and tier3 fields, and any other value,
  /// e.g. -1 or 3, falls back to tier1. The other per-tier getters below use the same mapping.
  /// </summary>
  public int GetUnlockRequirement( int tier ) {
    switch ( tier ) {
      case 0: return tier1UnlockRequirement;
      case 1: return tier2UnlockRequirement;
      case 2: return tier3UnlockRequirement;
    }

    return tier1UnlockRequirement;
  }

  public int GetUnlockCost( int tier ) {
    switch ( tier ) {
      case 0: return tier1UnlockCost;
      case 1: return tier2UnlockCost;
      case 2: return tier3UnlockCost;
    }

    return tier1UnlockCost;
  }

  public int[] GetDefaultEquippedIds( int tier ) {
    switch ( tier ) {
      case 0: return tier1DefaultEquippedIds;
      case 1: return tier2DefaultEquippedIds;
      case 2: return tier3DefaultEquippedIds;
    }

    return tier1DefaultEquippedIds;
  }

  public string GetGlobalPassiveDescriptionKey( int tier ) {
    switch ( tier ) {
      case 0: return tier1GlobalDescriptionKey;
      case 1: return tier2GlobalDescriptionKey;
      case 2: return tier3GlobalDescriptionKey;
    }

    return tier1GlobalDescriptionKey;
  }

  public string GetSpecialDescriptionKey( int tier ) {
    switch ( tier ) {
      case 0: return tier1SpecialDescriptionKey;
      case 1: return tier2SpecialDescriptionKey;
      case 2: return tier3SpecialDescriptionKey;
    }

    return tier1SpecialDescriptionKey;
  }

  /// <summary>
  /// With inStore set, a tier's store mesh is used when it is non-empty; e.g. tier 1 with an empty
  /// tier2StoreMeshName yields tier2MeshName.
  /// </summary>
  public string GetMeshName( int tier, bool inStore = false ) {
    switch ( tier ) {
      case 0: return inStore && !string.IsNullOrEmpty( tier1StoreMeshName ) ? tier1StoreMeshName : tier1MeshName;
      case 1: return inStore && !string.IsNullOrEmpty( tier2StoreMeshName ) ? tier2StoreMeshName : tier2MeshName;
      case 2: return inStore && !string.IsNullOrEmpty( tier3StoreMeshName ) ? tier3StoreMeshName : tier3MeshName;
    }

    return inStore && !string.IsNullOrEmpty( tier1StoreMeshName ) ? tier1StoreMeshName : tier1MeshName;
  }

  /// <summary>
  /// Prefixes the Characters folder; the spawn methods below pass GetMeshName to the bundle loader
  /// instead.
  /// </summary>
  public string GetMeshPath( int tier, bool inStore = false ) {
    return "Characters/" + GetMeshName( tier, inStore );
  }

  /// <summary>
  /// Coroutines cannot return values, so the spawned Animator is passed out through meshInstance.
  /// It is left null when the bundle asset is missing or has no Animator. The coroutine runs on
  /// this component, so its GameObject must be active.
  /// </summary>
  public IEnumerator SpawnMeshAsync( int tier, bool inStore, Vector3 spawnPos, Quaternion spawnRot, CoroutineOutParam<Animator> meshInstance ) {
    Animator asset = null;

    BundleLoader bl = new BundleLoader();
    yield return StartCoroutine( bl.LoadAssetFromBundles( GetMeshName( tier, inStore ) + ".prefab", 1f ) );
    if ( bl.assetTransform != null ) {
      asset = bl.assetTransform.GetComponent<Animator>();
    }

    meshInstance.value = (asset != null) ? Object.Instantiate( asset, spawnPos, spawnRot ) as Animator : null;
  }

  /// <summary>
  /// Blocking variant of SpawnMeshAsync that returns the instance directly, or null under the same
  /// conditions.
  /// </summary>
  public Animator SpawnMeshSync( int tier, bool inStore, Vector3 spawnPos, Quaternion spawnRot ) {
    Animator asset = null;

    asset = BundleLoader.LoadAssetFromBundlesSync<Animator>( GetMeshName( tier, inStore ) + ".prefab" );

    return (asset != null) ? Object.Instantiate( asset, spawnPos, spawnRot ) as Animator : null;
  }

  /// <summary>
  /// Creates the AnimControllerParent child if needed and resets its local transform. It then
  /// spawns the mesh for player.SelectedTier, always without the store variant, and places it at
  /// that child's origin.
  /// </summary>
  public IEnumerator SpawnMeshForPlayer( PlayerController player ) {
    if ( player == null ) {
      yield break;
    }

    if ( player.animControllerParent == null ) {
      player.animControllerParent = new GameObject( "AnimControllerParent" );
      player.animControllerParent.transform.parent = player.transform;
    }
    player.animControllerParent.transform.localPosition = Vector3.zero;
    player.animControllerParent.transform.localRotation = Quaternion.identity;
    player.animControllerParent.transform.localScale = Vector3.one;

    CoroutineOutParam<Animator> meshInstanceOutParam = new CoroutineOutParam<Animator>();
    // The instance sits at this far position until it is reparented below.
    yield return StartCoroutine( SpawnMeshAsync( player.SelectedTier, false, new Vector3( 10000.0f, 10000.0f, 10000.0f ), Quaternion.identity, meshInstanceOutParam ) );
    // Rechecked after the wait, because the player or its container may have been destroyed while
    // the bundle loaded, which Unity's null comparison reports as null.
    if ( meshInstanceOutParam.value != null && player != null && player.animControllerParent != null ) {
      meshInstanceOutParam.value.transform.parent = player.animControllerParent.transform;
      meshInstanceOutParam.value.transform.localPosition = Vector3.zero;
      meshInstanceOutParam.value.transform.localRotation = Quaternion.identity;

      player.animController = meshInstanceOutParam.value;

      // player.mesh becomes the GameObject holding the SkinnedMeshRenderer that
      // SceneUtils.GetComponentInChildren returns for the new instance.
      player.mesh = SceneUtils.GetComponentInChildren<SkinnedMeshRenderer>( meshInstanceOutParam.value ).gameObject;
    }
  }

  /// <summary>
  /// Here 1 and 2 select t2Stats and t3Stats and every other value t1Stats. A block the JSON lacked
  /// is null and is passed on as is.
  /// </summary>
  public void CopyStatsTo( StatCharacterJaltaria statChar, int tier ) {
    JSONObject statsFromJSON;
    switch ( tier ) {
      case 1:
        statsFromJSON = t2Stats; break;
      case 2:
        statsFromJSON = t3Stats; break;
      default:
        statsFromJSON = t1Stats; break;
    }
    
    statChar.FromJSON( statsFromJSON, true );
  }

  /// <summary>
  /// Writes the keys FromJSON reads in mixed case, which still round-trips because FromJSON
  /// lowercases keys. The raw stats blocks are not written.
  /// </summary>
  public JSONObject ToJSON() {
    JSONObject json = new JSONObject( JSONObject.Type.OBJECT );
    json.AddField( "id", id );
    json.AddField( "sortIndex", sortIndex );
    json.AddField( "charName", characterName );
    json.AddField( "charNameKey", characterNameKey );
    json.AddField( "charDescKey", characterDescriptionKey );
    json.AddField( "t1GlobalDescKey", tier1GlobalDescriptionKey );
    json.AddField( "t2GlobalDescKey", tier2GlobalDescriptionKey );
    json.AddField( "t3GlobalDescKey", tier3GlobalDescriptionKey );
    json.AddField( "t1SpecialDescKey", tier1SpecialDescriptionKey );
    json.AddField( "t2SpecialDescKey", tier2SpecialDescriptionKey );
    json.AddField( "t3SpecialDescKey", tier3SpecialDescriptionKey );
    json.AddField( "charCardItemId", characterCardItemId );
    json.AddField( "t1UnlockReq", tier1UnlockRequirement );
    json.AddField( "t2UnlockReq", tier2UnlockRequirement );
    json.AddField( "t3UnlockReq", tier3UnlockRequirement );
    json.AddField( "t1UnlockCost", tier1UnlockCost );
    json.AddField( "t2UnlockCost", tier2UnlockCost );
    json.AddField( "t3UnlockCost", tier3UnlockCost );
    json.AddField( "t1Mesh", tier1MeshName );
    json.AddField( "t2Mesh", tier2MeshName );
    json.AddField( "t3Mesh", tier3MeshName );
    json.AddField( "meshMenuOffset", JsonUtils.Vector3ToJSON( meshMenuOffset ) );
    json.AddField( "meshMenuRotation", JsonUtils.Vector3ToJSON( meshMenuRotation ) );
    json.AddField( "meshMenuScale", JsonUtils.Vector3ToJSON( meshMenuScale ) );
    json.AddField( "icon", iconName );
    json.AddField( "t1DefEquipped", JsonUtils.IntArrayToJSON( tier1DefaultEquippedIds ) );
    json.AddField( "t2DefEquipped", JsonUtils.IntArrayToJSON( tier2DefaultEquippedIds ) );
    json.AddField( "t3DefEquipped", JsonUtils.IntArrayToJSON( tier3DefaultEquippedIds ) );
    json.AddField( "t1StoMesh", tier1StoreMeshName );
    json.AddField( "t2StoMesh", tier2StoreMeshName );
    json.AddField( "t3StoMesh", tier3StoreMeshName );

    return json;
  }

  /// <summary>
  /// Each call adds a new component to gameObj, so every parsed meta is a separate component on
  /// that object.
  /// </summary>
  public static CharacterMeta FromJSON( GameObject gameObj, JSONObject json ) {
    CharacterMeta meta = gameObj.AddComponent<CharacterMeta>();

    meta.FromJSON( json );

    return meta;
  }

  /// <summary>
  /// Applies only keys present in json, matched case-insensitively; unknown keys are ignored and
  /// missing ones keep their current values. Numbers are cast to int, dropping any fraction, e.g.
  /// 2.9 becomes 2.
  /// </summary>
  public void FromJSON( JSONObject json ) {
    for ( int i = 0; i < json.list.Count; ++i ) {
      string key = json.keys[i].ToLower();
      JSONObject value = json.list[i];

      if ( key == "id" ) {
        id = (int)value.n;
      }
      else if ( key == "sortindex" ) {
        sortIndex = (int)value.n;
      }
      else if ( key == "charname" ) {
        characterName = value.str;
      }
      else if ( key == "charnamekey" ) {
        characterNameKey = value.str;
      }
      else if ( key == "chardesckey" ) {
        characterDescriptionKey = value.str;
      }
      else if ( key == "charcarditemid" ) {
        characterCardItemId = (int)value.n;
      }
      else if ( key == "t1unlockreq" ) {
        tier1UnlockRequirement = (int)value.n;
      }
      else if ( key == "t2unlockreq" ) {
        tier2UnlockRequirement = (int)value.n;
      }
      else if ( key == "t3unlockreq" ) {
        tier3UnlockRequirement = (int)value.n;
      }
      else if ( key == "t1unlockcost" ) {
        tier1UnlockCost = (int)value.n;
      }
      else if ( key == "t2unlockcost" ) {
        tier2UnlockCost = (int)value.n;
      }
      else if ( key == "t3unlockcost" ) {
        tier3UnlockCost = (int)value.n;
      }
      else if ( key == "t1mesh" ) {
        tier1MeshName = value.str;
      }
      else if ( key == "t2mesh" ) {
        tier2MeshName = value.str;
      }
      else if ( key == "t3mesh" ) {
        tier3MeshName = value.str;
      }
      else if ( key == "t1stomesh" ) {
        tier1StoreMeshName = value.str;
      }
      else if ( key == "t2stomesh" ) {
        tier2StoreMeshName = value.str;
      }
      else if ( key == "t3stomesh" ) {
        tier3StoreMeshName = value.str;
      }
      else if ( key == "meshmenuoffset" ) {
        // Non-array values leave the current vector unchanged, e.g. the default scale of one.
        if ( value.type == JSONObject.Type.ARRAY ) {
          meshMenuOffset = JsonUtils.Vector3FromJSON( value );
        }
      }
      else if ( key == "meshmenurotation" ) {
        if ( value.type == JSONObject.Type.ARRAY ) {
          meshMenuRotation = JsonUtils.Vector3FromJSON( value );
        }
      }
      else if ( key == "meshmenuscale" ) {
        if ( value.type == JSONObject.Type.ARRAY ) {
          meshMenuScale = JsonUtils.Vector3FromJSON( value );
        }
      }
      else if ( key == "icon" ) {
        iconName = value.str;
        icon = GetCharacterIconByName( iconName );
      }
      else if ( key == "t1defequipped" ) {
        tier1DefaultEquippedIds = JsonUtils.IntArrayFromJSON( value );
      }
      else if ( key == "t2defequipped" ) {
        tier2DefaultEquippedIds = JsonUtils.IntArrayFromJSON( value );
      }
      else if ( key == "t3defequipped" ) {
        tier3DefaultEquippedIds = JsonUtils.IntArrayFromJSON( value );
      }
      else if ( key == "t1stats" ) {
        t1Stats = value;
      }
      else if ( key == "t2stats" ) {
        t2Stats = value;
      }
      else if ( key == "t3stats" ) {
        t3Stats = value;
      }
      else if ( key == "t1globaldesckey" ) {
        tier1GlobalDescriptionKey = value.str;
      }
      else if ( key == "t2globaldesckey" ) {
        tier2GlobalDescriptionKey = value.str;
      }
      else if ( key == "t3globaldesckey" ) {
        tier3GlobalDescriptionKey = value.str;
      }
      else if ( key == "t1specialdesckey" ) {
        tier1SpecialDescriptionKey = value.str;
      }
      else if ( key == "t2specialdesckey" ) {
        tier2SpecialDescriptionKey = value.str;
      }
      else if ( key == "t3specialdesckey" ) {
        tier3SpecialDescriptionKey = value.str;
      }
    }
  }
}
