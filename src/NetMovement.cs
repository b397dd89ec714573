using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class NetMovement : MonoBehaviour
{
	public enum MovementState { JETPACK = 0, JETPACK_DEFLECTED, SUPERJETPACK, SUPERJETPACK_DEFLECTED, WALL_SLIDING, FALLING, SLAMMING, NORMAL = JETPACK, DASHING = JETPACK }

	/// <summary>
	/// Longest gap, in seconds, between recorded packets when nothing else forces one.
	/// </summary>
	private const float nominalPacketCollectionTime = 1f;

	// Used to detect a valid movement stream file.
	private const int MAGIC_NUMBER_MOVEMENTSTREAM = 369027870;

	// Used for crude sanity checking when loading a movement stream file to protect against a corrupt or spoofed file.
	private const int SANITY_CHECK_SIZE = 8192;

	public static bool drawDebug = false;

	// saved variables for playback recording
	private float recordingStartTime = 0f;
	private float lastRecordedTimeStamp = -10f;
	private MovementState lastRecordedState = MovementState.FALLING;
	private bool lastPacketCollision = false;
	private JetPackMovementInfo jetPackSaved;
	private JetPackMovementInfo superJetPackSaved;
	private ControllerVariables controllerVarsSaved = new ControllerVariables();
	private List<SavedMovementPacket> movementStreamSaved = new List<SavedMovementPacket>();

	// loaded movement stream variables for playback
	protected float replayStartTime = -1f;
	private JetPackMovementInfo jetPackInfo;
	private JetPackMovementInfo superJetPackInfo;
	[HideInInspector] public ControllerVariables controllerVars;
	private List<SavedMovementPacket> movementStream = new List<SavedMovementPacket>();
	private SavedMovementPacket pastPacket;
	private SavedMovementPacket nextPacket;
	protected int currentPlaybackIndex = -1;
	protected bool hasAlertedPlaybackEnd = false;
	public OnPlaybackEnded onPlaybackEnded;

	private CameraVolume cachedCamVol = null;				// used to reduce the number of camera lookups in here
	private SavedMovementPacket cachedCamPacket = null;

	// debug vars
	private Vector3 lastDebugPos = Vector3.zero;
	private int pathDrawIndex = 0;

	// --------------------------------------------------------------------------
	// For small helper struct sof information specific to Jetpacks.
	private class JetPackMovementInfo
	{
		public float jetVelocity;			// can basically be derived from sign() of velocity when moving upwards.
		public float jetTime;
		public float exitVelocity;
		public float exitTime;				// this is probably inferrable. Not a priority.

		// Constructor from an existing jetpack
		public JetPackMovementInfo(JetPackBasic jetpack)
		{
			if (jetpack == null)
				return;

			jetVelocity		= jetpack.FinalMoveVelocity;
			jetTime			= jetpack.FinalMoveTime;
			exitVelocity	= jetpack.FinalMoveExitVelocity;
			exitTime		= jetpack.FinalMoveExitTime;
		}

		// Construct from a file
		public JetPackMovementInfo(BinaryReader bstream, int version)
		{
			try {
				jetVelocity 	= bstream.ReadSingle();
				jetTime 		= bstream.ReadSingle();
				exitVelocity 	= bstream.ReadSingle();
				exitTime 		= bstream.ReadSingle();

				// Files older than 1101 carry one extra float per jetpack. It is read and
				// discarded to keep the stream aligned.
				if (version < 1101)	// backwards compatibility for values that are now not used.
					bstream.ReadSingle();
			}
			catch (IOException e) {
				Debug.LogWarning(string.Format("IO Exception: {0} caught and ignored while deserializing the " +
										   	   "JetPack info in the Ghost Mode movement stream.", e.GetType().Name));
			}
		}

		// Give the distance moved by a jetpack in a given amount of time, based on a previously defined function
		public float GetDistanceAtTime(float time)
		{
			float tToJetCap = Mathf.Min(time, jetTime);
			float tFromCapToExit = Mathf.Min(time - jetTime, exitTime);

			float jetDist = 0f;

			if (tToJetCap > 0f)
				jetDist += jetVelocity * tToJetCap;

			if (tFromCapToExit > 0f)
				jetDist += exitVelocity * tFromCapToExit;

			return jetDist;
		}

		// Save to a stream
		public void Serialize(BinaryWriter bstream)
		{
			try {
				bstream.Write(jetVelocity);
				bstream.Write(jetTime);
				bstream.Write(exitVelocity);
				bstream.Write(exitTime);
			}
			catch (IOException e) {
				Debug.LogWarning(string.Format("IO Exception: {0} caught and ignored while serializing the " +
												 "JetPack info in the Ghost Mode movement stream.", e.GetType().Name));
			}
		}
	}

	// --------------------------------------------------------------------------
	// For data associated specifically with a point of recorded movement data.
	public class SavedMovementPacket
	{
		public Vector3 position;
		public Vector2 velocity;
		public float timeStamp;
		public float timeInState;
		public char state;

		// Constructor from game state
		public SavedMovementPacket(Vector3 p, Vector2 v, float ts, float tis, MovementState s)
		{
			position = p;
			velocity = v;
			timeStamp = ts;
			timeInState = tis;
			// Stored as a char so the state takes little room in the stream; cast back to
			// MovementState on playback.
			state = (char)s;
		}

		// Construct from a stream.
		public SavedMovementPacket(BinaryReader bstream, int version)
		{
			try {
				position.x = bstream.ReadSingle();
				position.y = bstream.ReadSingle();
				position.z = bstream.ReadSingle();

				velocity.x = bstream.ReadSingle();
				velocity.y = bstream.ReadSingle();	

				timeStamp = bstream.ReadSingle();
				timeInState = bstream.ReadSingle();
		
				state = bstream.ReadChar();
			}
			catch (IOException e) {
				Debug.LogWarning(string.Format("IO Exception: {0} caught while deserializing the " +
					  	 		  "SavedMovementPacket in the Ghost Mode movement stream.", e.GetType().Name));
				throw;
			}
		}

		// Save this packet out to a stream
		public void Serialize(BinaryWriter bstream)
		{
			try {
				bstream.Write(position.x);
				bstream.Write(position.y);
				bstream.Write(position.z);

				bstream.Write(velocity.x);
				bstream.Write(velocity.y);

				bstream.Write(timeStamp);
				bstream.Write(timeInState);

				bstream.Write(state);
			}
			catch (IOException e) {
				Debug.LogWarning(string.Format("IO Exception: {0} caught and ignored while serializing the " +
											   "SavedMovementPacket in the Ghost Mode movement stream.", e.GetType().Name));
			}
		}
	}

	// ------------------------------------------------------------------------------------------------
	// Holds meta information for a ghost file that we can use for UI purposes.
	public class ControllerVariables
	{
		public int charId;
		public int charTier;
		public int weaponId;
		public long accountID;
		public string charMeshName;
		public int levelHash;
		public int levelSeed;
		public string characterJson;

		public float gravityMult = 0.5f;
		public float terminalVelocity = -8f;
		public float wallGravityMult = 0.1f;			// for some reason wall slide gravity mult differs from standard gravity mult.
		public short version = 1402;					// can be used to handle file backwards compatibility.

		public ControllerVariables()
		{
			gravityMult = 0.5f;
			terminalVelocity = -8f;
			wallGravityMult = 0.1f;
			version = 1402;
			levelHash = 0;
			levelSeed = 0;
			characterJson = "{}";
		}

		public ControllerVariables(BinaryReader bstream)
		{
			try {
				version = bstream.ReadInt16();

				gravityMult = bstream.ReadSingle();
				terminalVelocity = bstream.ReadSingle();
				wallGravityMult = bstream.ReadSingle();

				// Fields read here must follow the order Serialize writes. Older versions lack
				// some fields, so those come from the current account or level, or from fixed
				// defaults below 1201.
				if (version >= 1201) {
					charId = bstream.ReadInt32();
					charTier = bstream.ReadInt32();
					weaponId = bstream.ReadInt32();

					if ( version >= 1302 ) {
						accountID = bstream.ReadInt64();
					} else {
						accountID = AccountManager.Instance.AccountID;
					}
					charMeshName = bstream.ReadString();

					if ( version >= 1401) {
						levelHash = bstream.ReadInt32();
						levelSeed = bstream.ReadInt32();
					} else if (Level.Instance != null) {		// old format, don't have this info. 
						levelHash = Level.Instance.GetLevelHash();
						levelSeed = Level.Instance.GetLevelSeed();
					}
				}
				else {					// Assume it is dash guy, I guess.
					charId = 0;
					charTier = 1;
					weaponId = 30001;
					accountID = AccountManager.Instance.AccountID;
					charMeshName = "DashT1";
				}

				if ( version >= 1301 ) {
					characterJson = bstream.ReadString();
				} else {
					characterJson = "{}";
				}				
			}
			catch (IOException e) {
				Debug.LogWarning(string.Format("IO Exception: {0} caught and ignored while deserializing the " +
						   					   "ControllerVariables in the Ghost Mode movement stream.", e.GetType().Name));
			}
		}

		// Save this packet out to a stream
		public void Serialize(BinaryWriter bstream)
		{
			// Always writes the full current layout; the version field tells the reader which
			// fields to expect.
			try {
				bstream.Write(version);

				bstream.Write(gravityMult);
				bstream.Write(terminalVelocity);
				bstream.Write(wallGravityMult);

				bstream.Write(charId);
				bstream.Write(charTier);
				bstream.Write(weaponId);
				bstream.Write(accountID);
				bstream.Write(charMeshName);

				// --- added in version 1401
				bstream.Write(levelHash);
				bstream.Write(levelSeed);

				// --- Added in version 1301 ---
				bstream.Write( characterJson );
			}
			catch (IOException e) {
				Debug.LogWarning(string.Format("IO Exception: {0} caught and ignored while serializing the " +
					   						   "ControllerVariables in the Ghost Mode movement stream.", e.GetType().Name));
			}
		}
	}

	// --------------------------------------------------------------------------
	// START - recording functionality
	public void RecordStart(PlayerController pc, MovementState state)
	{
		recordingStartTime = Time.time;

		// cache off player environment
		jetPackSaved = new JetPackMovementInfo(pc.JetPackBasic);
		superJetPackSaved = new JetPackMovementInfo((JetPackBasic)pc.JetPackSuper);

		// cache off controller info
		controllerVarsSaved.gravityMult = (pc.Gravity / -9.8f);
		controllerVarsSaved.terminalVelocity = pc.gravityTerminalVelocity;
		controllerVarsSaved.wallGravityMult = pc.wallGravityMultiplier;

		controllerVarsSaved.charId = pc.CurrentCharacter.Meta.id;
		controllerVarsSaved.charTier = pc.CurrentCharacter.SelectedTier;
		controllerVarsSaved.charMeshName = pc.CurrentCharacter.Meta.GetMeshName(controllerVarsSaved.charTier, false);
		controllerVarsSaved.weaponId = pc.CurrentCharacter.EquippedIds[(int)Entity.Category.RIGHTHAND];
		controllerVarsSaved.accountID = AccountManager.Instance.AccountID;

		controllerVarsSaved.characterJson = pc.CurrentCharacter.ToJSON().ToString();

		if (Level.Instance != null) {
			controllerVarsSaved.levelHash = Level.Instance.GetLevelExtendedHash();
			controllerVarsSaved.levelSeed = Level.Instance.GetLevelSeed();
		}

		// cache off movement stream
		movementStreamSaved.Clear();
		// The first packet always sits at time 0 with zero velocity, so playback has a starting
		// point before any frame is recorded.
		movementStreamSaved.Add(new SavedMovementPacket(pc.transform.position, Vector3.zero, 0f, 0f, state));

		// Measures the one-second interval from the start, so the first periodic packet comes one
		// second in.
		this.lastRecordedTimeStamp = this.recordingStartTime;
		this.lastRecordedState = state;
		lastPacketCollision = false;
	}

	public void RecordFrameIfNeeded(EntityController ec, Vector2 velocity, MovementState state, float timeInState, bool collided, bool shouldSend)
	{
		float curTime = Time.time;

		// A packet is written on a forced send, on a state change, when a collision starts (not
		// while it continues), or once nominalPacketCollectionTime has passed since the last
		// packet.
		if ((shouldSend) || (this.lastRecordedState != state) || (collided && lastPacketCollision != collided) || (curTime - this.lastRecordedTimeStamp >= nominalPacketCollectionTime)) {
			// Timestamps are relative to recordingStartTime; playback subtracts replayStartTime so
			// both share the same zero.
			movementStreamSaved.Add(new SavedMovementPacket(ec.transform.position, velocity, curTime - recordingStartTime, timeInState, state));

			this.lastRecordedTimeStamp = curTime;
			this.lastRecordedState = state;
			lastPacketCollision = collided;
		}
	}

	// Writes a file of the playback data that we can load in later.
	public void WriteMovementReplay(string mimeMovementData, string filename)
	{
		// FileMode.Create overwrites any existing file of that name.
		Stream fstream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
		BinaryWriter bstream = new BinaryWriter(fstream);

		bstream.Write(System.Convert.FromBase64String(mimeMovementData));

		bstream.Flush();
		bstream.Close();
	}

	/// <summary>
	/// Removes every .ghost file found under persistentDataPath. Errors are logged rather than
	/// thrown.
	/// </summary>
	public static void DeleteAllGhostFiles()
	{
		try {
			var dir = new DirectoryInfo(Application.persistentDataPath);
			FileInfo[] info = dir.GetFiles("*.ghost", SearchOption.AllDirectories);
			foreach (FileInfo file in info) {
				string fullPath = Application.persistentDataPath + '/' + file.Name;
				File.Delete(fullPath);
			}
		}
		catch (System.Exception e) {
			Debug.LogError("ERROR - deleting ghost files: " + e.Message);
		}
	}

	public string SerializeMovementStream()
	{
		// Refuses to serialize before RecordStart has run, or when the packet count falls outside
		// 1..SANITY_CHECK_SIZE, the range the loader accepts.
		if (jetPackSaved == null ||
			superJetPackSaved == null ||
			movementStreamSaved == null ||
			movementStreamSaved.Count <= 0 || movementStreamSaved.Count > SANITY_CHECK_SIZE)
		{
			Debug.LogError("General ERROR in SerializeMovementStream serialization - state is corrupt.");
			return null;
		}

		try {
			MemoryStream ms = new MemoryStream();
			BinaryWriter bstream = new BinaryWriter(ms);

			// write keystone - a simple magic number to make sure we've got something that is at least correct
			bstream.Write(MAGIC_NUMBER_MOVEMENTSTREAM);

			// note: version numbering matches patch version at last change.
			controllerVarsSaved.Serialize(bstream);
			jetPackSaved.Serialize(bstream);
			superJetPackSaved.Serialize(bstream);

			// write out the movement stream length for sanity checking on load.
			bstream.Write(movementStreamSaved.Count);

			// write out the stream.
			for (int i = 0; i < movementStreamSaved.Count; i++)
				movementStreamSaved[i].Serialize(bstream);

			bstream.Flush();

			// Returned as base64; WriteMovementReplay decodes it back to raw bytes.
			string mimeData = System.Convert.ToBase64String(ms.ToArray ());
			return mimeData;
		}
		catch (IOException e) {
			Debug.LogWarning(string.Format("IO Exception: {0} caught and ignored while trying to write the Ghost Mode movement stream.", e.GetType().Name));
		}
		catch (System.Exception e) {
			Debug.LogWarning(string.Format("General Exception: {0} caught and ignored while trying to write the Ghost Mode movement stream.", e.GetType().Name));
		}

		return null;
	}
	// STOP - recording functionality
	// --------------------------------------------------------------------------


	// --------------------------------------------------------------------------
	// Start - playback functionality
	// Given a local filename, load all the ghost file data about character vars and movement stream
	public bool DeserializeMovementStream(string filename)
	{
		try {
			Stream fstream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
			BinaryReader bstream = new BinaryReader(fstream);

			int keystone = bstream.ReadInt32();

			if (keystone != MAGIC_NUMBER_MOVEMENTSTREAM) {
				bstream.Close();
				throw new IOException("Invalid File format for Ghost movement stream.");
			}

			controllerVars = new ControllerVariables(bstream);
			jetPackInfo = new JetPackMovementInfo(bstream, controllerVars.version);
			superJetPackInfo = new JetPackMovementInfo(bstream, controllerVars.version);

			int movementStreamLength = bstream.ReadInt32();

			// rudimentary sanity check so we don't suck up a ton of memory looking for the end of the stream.
			if (movementStreamLength <= 0 || movementStreamLength > SANITY_CHECK_SIZE) {
				bstream.Close();
				throw new IOException("Invalid Movement Stream Length.");
			}

			// Level hash sanity check.
			int extendedLevelHash;
			// Files up to 1401 stored the plain level hash, while newer ones store the extended
			// hash that RecordStart saves. The comparison must use the matching kind.
			if (controllerVars.version <= 1401) {
				extendedLevelHash = Level.Instance.GetLevelHash();
			} else {
				extendedLevelHash = Level.Instance.GetLevelExtendedHash();
			}
			
			if (controllerVars.levelHash != extendedLevelHash || 
				controllerVars.levelSeed != Level.Instance.GetLevelSeed()) {
				bstream.Close();
				throw new IOException("Ghost save is not for the current level arrangement.");
			}

			movementStream = new List<SavedMovementPacket>(movementStreamLength);

			for (int i = 0; i < movementStreamLength; i++)
				movementStream.Add(new SavedMovementPacket(bstream, controllerVars.version));

			bstream.Close();
		}
		catch (IOException e) {
			Debug.LogWarning(string.Format("IO Exception: {0} caught and ignored while trying to read the Ghost Mode movement stream.", e.GetType().Name));
			movementStream.Clear();
		}
		catch (System.Exception e) {
			Debug.LogWarning(string.Format("General Exception: {0} caught and ignored while trying to read the Ghost Mode movement stream.", e.GetType().Name));
		}

		// Set even when loading failed; the return value reports whether any packets are
		// available.
		this.replayStartTime = Time.time;

		return movementStream.Count > 0;
	}

	/// <summary>
	/// Reads only the magic number and controller variables, for UI use without loading packets.
	/// Returns null when the magic number does not match.
	/// </summary>
	public static ControllerVariables DeserializeMovementStreamHeaderOnly(byte[] data)
	{
		ControllerVariables controllerVariables = null;

		try {
			Stream fstream = new MemoryStream(data);
			BinaryReader bstream = new BinaryReader(fstream);

			int keystone = bstream.ReadInt32();

			if (keystone != MAGIC_NUMBER_MOVEMENTSTREAM)
				throw new IOException("Invalid File format for Ghost movement stream header.");

			controllerVariables = new ControllerVariables(bstream);

			bstream.Close();
			fstream.Close();
		}
		catch (IOException e) {
			Debug.LogWarning(string.Format("IO Exception: {0} caught and ignored while trying to read the Ghost Mode movement stream header.", e.GetType().Name));
		}
		catch (System.Exception e) {
			Debug.LogWarning(string.Format("General Exception: {0} caught and ignored while trying to read the Ghost Mode movement stream header.", e.GetType().Name));
		}

		return controllerVariables;
	}

	public void SetStartingTime()
	{
		this.replayStartTime = Time.time;
		// Index -1 forces the next lookup to seek from packet 0, and clearing the flag lets the
		// end-of-playback callback fire again.
		this.currentPlaybackIndex = -1;
		this.hasAlertedPlaybackEnd = false;
	}

	public bool ValidFileIsLoaded()
	{
		// replayStartTime starts at -1 until a load or SetStartingTime sets it.
		return (movementStream.Count > 0 && replayStartTime >= 0f);
	}

	private void AdvanceToCurrentPacket(float timeIn)
	{
		// Leaves the index on the first packet whose timestamp is not before timeIn, or on Count
		// when every packet is earlier.
		while (currentPlaybackIndex < movementStream.Count && movementStream[currentPlaybackIndex].timeStamp < timeIn) {
			currentPlaybackIndex++;
		}

		if (currentPlaybackIndex > 0)
			pastPacket = movementStream[currentPlaybackIndex - 1];
		else
			pastPacket = movementStream[0];

		// A null nextPacket marks the end of the stream and triggers the playback-ended path.
		if (currentPlaybackIndex < movementStream.Count)
			nextPacket = movementStream[currentPlaybackIndex];
		else
			nextPacket = null;
	}

	// Helper function to find where we will be when falling or wall sliding.
	private float GetTerminalVelocity(bool useWallSlideMax)
	{
		// Wall sliding caps fall speed at a fraction of the normal terminal velocity. With the
		// defaults this is -8 * 0.1 = -0.8.
		if (useWallSlideMax)
			return controllerVars.terminalVelocity * controllerVars.wallGravityMult;

		return controllerVars.terminalVelocity;
	}

	// Helper function to find when we will reach terminal velocity when falling or wall sliding.
	private float GetGravityAccelTime(float curVel, bool useWallSlideMax)
	{
		float accel = -9.8f * controllerVars.gravityMult;

		if (accel >= -Mathf.Epsilon)
			return float.MaxValue;

		float terminalVel = GetTerminalVelocity(useWallSlideMax);

		return (terminalVel - curVel) / accel;
	}

	public CameraVolume GetCachedCameraVolumeForPacket(SavedMovementPacket packet)
	{
		// Re-runs the camera volume lookup only when asked about a different packet, or when the
		// last lookup found none.
		if (cachedCamVol == null || (packet != cachedCamPacket)) {
			cachedCamVol = GhostController.GetCameraVolumeForPosition(packet.position);
			cachedCamPacket = packet;
		}

		return cachedCamVol;
	}

	private Vector3 ExtrapolateFromPast(SavedMovementPacket past, float timeIn)
	{
		// find time since the recorded packet.
		float extrapolatedTime = timeIn - past.timeStamp;

		Vector3 newPos = past.position;

		CameraVolume camVolume = GetCachedCameraVolumeForPacket(past);
		// Without a camera volume for the packet, the recorded position is returned unchanged.
		if (camVolume == null)
			return newPos;

		switch ((MovementState)past.state) {
			case MovementState.JETPACK: {
				// Uses the difference of the distance curve between the packet's time in state and
				// the extrapolated time, so the move picks up partway through the jet phases
				// instead of restarting them.
				float distFromPast = jetPackInfo.GetDistanceAtTime(past.timeInState);
				float distAtExtrapolated = jetPackInfo.GetDistanceAtTime(past.timeInState + extrapolatedTime);
				newPos += CameraVolumeController.GetWorldMove(newPos, past.velocity, distAtExtrapolated - distFromPast, camVolume);
				break;
			}
			case MovementState.JETPACK_DEFLECTED: {
				newPos += CameraVolumeController.GetWorldMove(newPos, past.velocity, extrapolatedTime, camVolume);
				break;
			}
			case MovementState.SUPERJETPACK: {
				float distFromPast = superJetPackInfo.GetDistanceAtTime(past.timeInState);
				float distAtExtrapolated = superJetPackInfo.GetDistanceAtTime(past.timeInState + extrapolatedTime);
				newPos += CameraVolumeController.GetWorldMove(newPos, past.velocity, distAtExtrapolated - distFromPast, camVolume);
				break;
			}
			case MovementState.SUPERJETPACK_DEFLECTED: {
				newPos += CameraVolumeController.GetWorldMove(newPos, past.velocity, extrapolatedTime, camVolume);
				break;
			}
			case MovementState.FALLING:
			case MovementState.WALL_SLIDING: {
				bool wallSlide = (past.state == (int)MovementState.WALL_SLIDING);

				float gravityAccelTime = GetGravityAccelTime(past.velocity.y, wallSlide);

				// Ballistic branch: v*t plus 0.5*a*t*t with a = -9.8*gravityMult. Example:
				// gravityMult 0.5 gives a = -4.9, so after 0.4s the drop is 0.392 below the linear
				// move.
				if (gravityAccelTime > extrapolatedTime) {
					newPos += CameraVolumeController.GetWorldMove(newPos, new Vector2(past.velocity.x, past.velocity.y), extrapolatedTime, camVolume);
					newPos.y += 0.5f * (-9.8f * controllerVars.gravityMult) * extrapolatedTime * extrapolatedTime;
				}
				else {
					Vector2 velocity = new Vector2(past.velocity.x, GetTerminalVelocity(wallSlide));

					newPos += CameraVolumeController.GetWorldMove(newPos, velocity, extrapolatedTime, camVolume);

					// subtracted returns those we already accelerated through.
					newPos.y -= 0.5f * (-9.8f * controllerVars.gravityMult) * gravityAccelTime * gravityAccelTime;
				}
				break;
			}
		}

		return newPos;
	}

	/// <summary>
	/// Blends the extrapolated position toward the recorded next packet. When the extrapolation
	/// does not overshoot, at the next packet's timestamp the result lands exactly on
	/// nextPacket.position. Callers must ensure nextPacket is non-null.
	/// </summary>
	private void InterpolateToNext(ref Vector3 pos, float timeIn)
	{
		// interpolate fully if we're more than a packet and an epsilon away from the past.
		float timeSincePast = timeIn - pastPacket.timeStamp;
		// Besides skipping the blend right at a packet, this guard avoids a zero divisor: at the
		// start of playback past and next can both be packet 0, and timeIn is then at most 0.
		if (timeSincePast > Mathf.Epsilon) {
			float timeInterpolant = timeSincePast / (nextPacket.timeStamp - pastPacket.timeStamp);

			// interpolate fully only if we haven't considerably overshot the next position.
			Vector3 extrapolatedNextPos = ExtrapolateFromPast(pastPacket, nextPacket.timeStamp);

			Vector3 firstToLast = nextPacket.position - pastPacket.position;
			float firstToLastMagnitude = firstToLast.magnitude;

			// Past and next positions coincide, so there is no direction to project on; snap to
			// the next position.
			if (firstToLastMagnitude < Mathf.Epsilon) {
				pos = nextPacket.position;
			} else {
				firstToLast = firstToLast / firstToLastMagnitude;
				
				// Length of the predicted move along the past-to-next direction. If it overshoots
				// the recorded segment, the excess is pulled back along that direction so the
				// blend does not drag the ghost past the next point.
				float magProjected = Vector3.Dot(firstToLast, extrapolatedNextPos - pastPacket.position);

				if (magProjected > firstToLastMagnitude) {
					extrapolatedNextPos -= firstToLast * (magProjected - firstToLastMagnitude);
				}

				pos += timeInterpolant * (nextPacket.position - extrapolatedNextPos);
			}
		}
	}

	protected void GetPastAndNextPackets(float timeIn)
	{
		// skip seeking if the times calculated are equal
		if (currentPlaybackIndex < 0 || pastPacket.timeStamp > timeIn) {
			currentPlaybackIndex = 0;
			AdvanceToCurrentPacket(timeIn);
		} else if (nextPacket != null && nextPacket.timeStamp < timeIn) {
			AdvanceToCurrentPacket(timeIn);
		}
	}

	public SavedMovementPacket GetLastValidPacket(float timeIn)
	{
		// make the packets into deltas
		timeIn -= replayStartTime;

		GetPastAndNextPackets(timeIn);

		return pastPacket;
	}

	public Vector3 GetLastValidPositionFromStream(float timeIn)
	{
		// make the packets into deltas
		timeIn -= replayStartTime;

		GetPastAndNextPackets(timeIn);

		return pastPacket.position;
	}

	// draws the path recorded and the path generated visually for debugging in the debug console the GhostController prefab.
	private void DrawDebugMovement(Vector3 pos)
	{
		// draw the set positions baked into the current stream.
		if (pathDrawIndex < movementStream.Count - 1) {
			int lastIndex = movementStream.Count;

			while (pathDrawIndex < lastIndex - 1) {
				CameraVolume curCamVolume = GhostController.GetCameraVolumeForPosition(movementStream[pathDrawIndex].position);

				if (curCamVolume == null)
					break;

				Debug.DrawLine(
					movementStream[pathDrawIndex].position, 
					movementStream[pathDrawIndex + 1].position,
					Color.magenta,
					1000f);

				Vector3 extrapolatedLast = ExtrapolateFromPast(movementStream[pathDrawIndex], movementStream[pathDrawIndex + 1].timeStamp);

				Debug.DrawLine(
					movementStream[pathDrawIndex].position + (0.2f * Vector3.up), 
					extrapolatedLast + (0.2f * Vector3.up), 
					Color.red,
					1000f);

				pathDrawIndex++;
			}
		}

		// A zero lastDebugPos marks the first call, when there is no previous position to connect.
		if (lastDebugPos != Vector3.zero) {
			Debug.DrawLine(lastDebugPos, pos, Color.blue, 60f);
			Debug.DrawLine(pos, pos + (0.5f * Vector3.up), Color.yellow, 60f);
		}

		lastDebugPos = pos;
	}

	// Interpolate between frames
	public Vector3 InterpolateMovementFromNetMove(EntityController ec, float timeIn)
	{
		// make the packets into deltas
		timeIn -= replayStartTime;

		// locate the recorded states
		GetPastAndNextPackets(timeIn);

		if (nextPacket == null) {
			// The end callback fires once per playback, until SetStartingTime clears the flag.
			if (!hasAlertedPlaybackEnd) {
				hasAlertedPlaybackEnd = true;
				if (onPlaybackEnded != null) {
					onPlaybackEnded();
				}
			}

			return pastPacket.position;
		}

		Vector3 newPos = ExtrapolateFromPast(pastPacket, timeIn);
		InterpolateToNext(ref newPos, timeIn);

		// Takes the recorded velocity of the past packet, not the velocity of the blended motion.
		ec.Velocity = pastPacket.velocity;		// do we have a point in resolving an actual velocity vector? At the moment it is just for animations.

		if (drawDebug) {
			DrawDebugMovement(newPos);
		}

		return newPos;
	}
	// STOP - playback functionality
	// --------------------------------------------------------------------------
}
