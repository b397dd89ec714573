using UnityEngine;

// Specifies that this number represents qualifiers
[System.Flags]
public enum EventTypeQualifierFlags
{
	/// <summary>
	/// Flags are stored in JSON as their int value, so existing bit positions must keep their
	/// shifts.
	/// </summary>
	None						= 0,
	WeaponNonDamaging			= 1 << 0,
	WeaponDamaging				= 1 << 1,
	WeaponDirect				= 1 << 2,
	SelfEntityDeadlyBot			= 1 << 3,
	WeaponArea					= 1 << 4,
	WeaponJetPackSuper			= 1 << 5,
	WeaponJetPackAbility		= 1 << 6,
	WeaponJetPackBasic			= 1 << 7,
	WeaponSelfDirected			= 1 << 8,
	TargetEntityNonBoss			= 1 << 9,
}

public class BufGroupJaltaria : BufGroup
{
	// Specify required conditions for this buffgroup to perform action.
	[EnumFlagAttribute("Event Type Qualifier Flags")]
	public EventTypeQualifierFlags eventTypeQualifierFlags;

	public CharacterPosture requiredPosture = CharacterPosture.ANY;

	/// <summary>
	/// A negative value means any phase. The default -1 is left out of JSON.
	/// </summary>
	public int requiredPhase = -1;

	// Make sure we are overriding the instance of buf group.
	BufGroupJaltaria()
	{
		// CreateInstance adds the component by this class name, so renaming BufGroupInstanceJaltaria
		// requires updating this string.
		this.instanceClassName = "BufGroupInstanceJaltaria";
	}

	public override JSONObject ToJSON( BufGroup.BufSerializeFilter filterCallback )
	{
		JSONObject jsonBufGroup = base.ToJSON( filterCallback );
		
		// Default values are not written. ApplyJSON leaves a field unchanged when its key is
		// absent.
		if ( requiredPosture != CharacterPosture.ANY )
		{
			jsonBufGroup.AddField( "requiredPosture", requiredPosture.ToString() );
		}
		
		if ( requiredPhase != -1 )
		{
			jsonBufGroup.AddField( "requiredPhase", requiredPhase );
		}

		if ( eventTypeQualifierFlags != EventTypeQualifierFlags.None )
		{
			jsonBufGroup.AddField( "eventTypeQualifierFlags", (int)eventTypeQualifierFlags );
		}

		return jsonBufGroup;
	}
	
	public override void ApplyJSON( JSONObject jsonBufGroup, bool fetchingStats = false )
	{
		base.ApplyJSON( jsonBufGroup, fetchingStats );
		
		for ( int i = 0; i < jsonBufGroup.list.Count; i++ )
		{
			string key = jsonBufGroup.keys[i];
			JSONObject val = jsonBufGroup.list[i];
			
			if ( key == "requiredPosture" )
			{
				// An unrecognized posture string falls back to ANY.
				requiredPosture = StatBase.ConvertStringToEnumType<CharacterPosture>( val.str, CharacterPosture.ANY );
			}
			else if ( key == "requiredPhase" )
			{
				requiredPhase = (int)val.n;
			}
			else if ( key == "eventTypeQualifierFlags" )
			{
				eventTypeQualifierFlags = (EventTypeQualifierFlags)(int)val.n;
			}
		}
	}

	/// <summary>
	/// Initializes a new BufGroupInstanceJaltaria subclassed from BufGroupInstance.
	/// </summary>
	/// <returns>The instance.</returns>
	/// <param name="stats">Stats.</param>
	/// <param name="weapon">Weapon.</param>
	public override BufGroupInstance CreateInstance( StatBase stats, WeaponBase weapon )
	{
		VerifyBufCategory();

		// The instance is added as a component on the stats GameObject.
		BufGroupInstance instance = BufGroupInstance.Factory.AddComponent( instanceClassName, stats.gameObject, false );

		instance.InitializeBufGroupInstance( this, stats, weapon );

		return instance;
	}

	public bool CheckQualifierMask( EventTypeQualifierFlags flags )
	{
		// If we do not require any qualifiers pass all tests
		int required = (int)this.eventTypeQualifierFlags;
		int actual = (int)flags;

		// Every required bit must be set, and extra bits are ignored. Example: required
		// Super|NonBoss (0x220) fails with 0x20 and passes with 0x228.
		if ( required == (int)EventTypeQualifierFlags.None || ( actual & required ) == required)
		{
			return true;
		}

		return false;
	}
}
