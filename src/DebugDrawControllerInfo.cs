/*
 * Draws an on-screen debug panel for each tracked controller, showing live state for players, pets
 * and AI-driven NPCs. Update rebuilds the public controllers list from the scene at intervals.
 * OnGUI lays the panels out in a wrapping grid and drops any entry that is null, no longer
 * qualifies, or is of another type. scrollPositions holds each panel's scroll offset at the same
 * index, so every removal from controllers also removes that index there.
 * ValidateScrollPositionsListSize resizes it before use, and small Display helpers each emit one
 * GUILayout row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class DebugDrawControllerInfo: MonoBehaviour
{
	/// <summary>
	/// Rebuilt by Update when automaticallyAddNPCs is on; otherwise OnGUI draws whatever the list
	/// holds.
	/// </summary>
	public List<MonoBehaviour> controllers;
	public bool automaticallyAddNPCs = true;
	/// <summary>
	/// Seconds between rescans of the scene.
	/// </summary>
	public float autoAddInterval = 1.0f;

	/// <summary>
	/// Index-aligned with controllers: entry i is the scroll offset of panel i.
	/// </summary>
	List<Vector2> scrollPositions = new List<Vector2>();

	public float uiSpacing = 5;
	public float uiWidth = 200;
	public float uiHeight = 400;
	public float uiEntryHeight = 20;

	/// <summary>
	/// Counts down to the next rescan. It starts at 0.1 so the first scan comes soon after start,
	/// then resets to autoAddInterval.
	/// </summary>
	float addNPCsTimer = 0.1f;


	// ============================================================================


	public void Update()
	{
		if(automaticallyAddNPCs)
		{
			addNPCsTimer -= Time.deltaTime;
			if(addNPCsTimer <= 0)
			{
				addNPCsTimer = autoAddInterval;

				EntityController[] controllerObjects = FindObjectsOfType<EntityController>();

				// Rebuilt in a fixed order: enabled players, then enabled pets, then enabled NPCs
				// with AI on; this order is also the panel order on screen.
				controllers.Clear();

                for (int i = 0; i < controllerObjects.Length; i++ )
                {
                    if (controllerObjects[i] is PlayerController
                        && controllerObjects[i].enabled)
					    controllers.Add(controllerObjects[i]);
                }

				PetController[] pets = FindObjectsOfType<PetController>();

				for(int i=0; i<pets.Length; i++)
				{
					if(pets[i].enabled)
						controllers.Add(pets[i]);
				}

                for( int i=0; i<controllerObjects.Length; i++ )
                {
                    if( controllerObjects[i] is NPCController &&
                        controllerObjects[i].enabled &&
                        ( controllerObjects[i] as NPCController ).IsAIEnabled )
                        controllers.Add( controllerObjects[i] );
                }

				// Matches the offset count to the new list; existing offsets stay with their
				// index, not with their controller.
				ValidateScrollPositionsListSize();
			}
		}
	}

	public void OnGUI()
	{
		// Called again here because the list may have changed since Update, and the panels below
		// index scrollPositions directly.
		ValidateScrollPositionsListSize();

		TimeScaleManager.DisplayDebugGUI();

		if(controllers != null) for(int i=0; i<controllers.Count; i++)
		{
			float x;
			float y;

			x = uiSpacing;
			y = uiSpacing;

			// Steps through the earlier panels to find this one's slot. Each step moves right by
			// width plus spacing and wraps to a new row when the panel would pass the screen edge.
			// With spacing 5, width 200, height 400 and a 640-pixel screen, panels 0 to 2 sit at x
			// 5, 210 and 415, and panel 3 wraps to x 5, y 410.
			for(int a=0; a<i; a++)
			{
				x += uiSpacing + uiWidth;
				if(x + uiWidth > Screen.width)
				{
					x = uiSpacing;
					y += uiSpacing + uiHeight;
				}
			}

			if(controllers[i] is NPCController)
			{
				NPCController controller;

				controller = controllers[i] as NPCController;

				// make sure the controller is not null since we just cast it
				if (controller == null || !controller.IsAIEnabled)
				{
					// Removing from both lists keeps them aligned, and stepping i back revisits
					// the element that moved into this index.
					controllers.RemoveAt(i);
					scrollPositions.RemoveAt(i);
					i--;
					continue;
				}

				Rect bounds = new Rect(x, y, uiWidth, uiHeight);
				GUILayout.BeginArea(bounds, GUI.skin.box);
				// This overload always shows the vertical scrollbar, unlike the player and pet
				// panels.
				scrollPositions[i] = GUILayout.BeginScrollView(scrollPositions[i], false, true, GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));

				DisplaySectionTitle(controller.name);

				DisplayEntry("Posture", controller.Posture.ToString());
				DisplayEntry("TargetPost", controller.TargetPosture.ToString());
				DisplayEntry("Phase", controller.CurrentPhase.ToString());
				DisplayEntry("TimeInPhase", controller.TimeInCurrentPhase.ToString());
				DisplayEntry("Health", controller.Health.ToString());
				DisplayEntry("Power", controller.Power.ToString());
				DisplayEntry("MoveState", controller.MovementState.ToString());

				DisplayDivider();

				DisplaySectionTitle("Weapons");

				for (int j = 0; j < controller.weaponSlots.Length; j++)
				{
					WeaponBase weapon = controller.weaponSlots[j];

					DisplaySubTitle(weapon.name);
					DisplayEntry("State", weapon.CurrentState.ToString());
					DisplayEntry("TryingToFire", weapon.IsTryingToFire.ToString());
				}

				GUILayout.EndScrollView();
				GUILayout.EndArea();
			}
			else if(controllers[i] is PlayerController)
			{
				PlayerController controller;

				controller = controllers[i] as PlayerController;

				if (controller == null)
				{
					controllers.RemoveAt(i);
					scrollPositions.RemoveAt(i);
					i--;
					continue;
				}

				Rect bounds = new Rect(x, y, uiWidth, uiHeight);
				GUILayout.BeginArea(bounds, GUI.skin.box);
				scrollPositions[i] = GUILayout.BeginScrollView(scrollPositions[i], GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));

				DisplaySectionTitle(controller.name);

				DisplayEntry("Health", controller.Health.ToString());
				DisplayEntry("Power", controller.Power.ToString());
				DisplayEntry("TSP", controller.Stats.timeSlowPool.GetAsInt().IntValue.ToString());
				DisplayEntry("VelX",  controller.Velocity.x.ToString());
				DisplayEntry("VelY",  controller.Velocity.y.ToString());


                float recoveringPower = 0;
                Vector3 slowVelocity = Vector3.zero;
                // Two locals are passed by ref, but only the returned state is displayed.
                NetMovement.MovementState movementState = controller.GetMovementState( ref recoveringPower, ref slowVelocity );
				DisplayEntry("Move State", movementState.ToString() );

                DisplaySubTitle(controller.JetPackBasic.name);
                DisplayEntry("State", controller.JetPackBasic.CurrentState.ToString());
                DisplayEntry("IsSimulating", controller.JetPackBasic.IsSimulating().ToString());

                DisplaySubTitle(controller.JetPackSuper.name);
                DisplayEntry("State", controller.JetPackSuper.CurrentState.ToString());
                DisplayEntry("IsSimulating", controller.JetPackSuper.IsSimulating().ToString());

                if (controller.JetPackAbility1 != null)
                {
                    DisplaySubTitle(controller.JetPackAbility1.name);
                    DisplayEntry("State", controller.JetPackAbility1.CurrentState.ToString());
                }

                if (controller.JetPackAbility2 != null)
                {
                    DisplaySubTitle(controller.JetPackAbility2.name);
                    DisplayEntry("State", controller.JetPackAbility2.CurrentState.ToString());
                }

				DisplaySubTitle("Level Info");
				// Shows 0 when no Level exists.
				DisplayEntry("Bot Count", Level.Instance == null ? "0" : Level.Instance.botSpawnCount.ToString ());

				GUILayout.EndScrollView();
				GUILayout.EndArea();
			}
			else if(controllers[i] is PetController)
			{
				PetController controller;

				controller = controllers[i] as PetController;

				if (controller == null)
				{
					controllers.RemoveAt(i);
					scrollPositions.RemoveAt(i);
					i--;
					continue;
				}

				Rect bounds = new Rect(x, y, uiWidth, uiHeight);
				GUILayout.BeginArea(bounds, GUI.skin.box);
				scrollPositions[i] = GUILayout.BeginScrollView(scrollPositions[i], GUILayout.ExpandWidth(true), GUILayout.ExpandHeight(true));

				DisplaySectionTitle(controller.name);

				DisplayDivider();

				DisplaySectionTitle("Abilities");

				for(int a=0; a<controller.Abilities.Length; a++)
				{
					PetAbility ability = controller.Abilities[a];

					DisplaySubTitle(ability.GetType().ToString());
					DisplayEntry("IsReady", ability.AbilityReady.ToString());
					DisplayEntry("IsActive", ability.AbilityActive.ToString());

					// Weapon rows appear only for abilities that have a weapon.
					if (ability.weapon != null)
					{
						DisplayEntry("State", ability.weapon.CurrentState.ToString());
						DisplayEntry("TryingToFire", ability.weapon.IsTryingToFire.ToString());
					}
				}

				GUILayout.EndScrollView();
				GUILayout.EndArea();
			}
			else
			{
				// Any other controller type is dropped from the list and gets no panel.
				controllers.RemoveAt(i);
				scrollPositions.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// Pads with zero offsets or trims from the end until both lists have the same count.
	/// </summary>
	void ValidateScrollPositionsListSize()
	{
		while(scrollPositions.Count < controllers.Count)
		{
			scrollPositions.Add(Vector2.zero);
		}

		while(scrollPositions.Count > controllers.Count)
		{
			scrollPositions.RemoveAt(scrollPositions.Count - 1);
		}
	}

	/// <summary>
	/// Label pushed to the right by flexible space, with a value field half the panel width beside
	/// it, both at a fixed row height.
	/// </summary>
	void DisplayEntry(string label, string content)
	{
		GUILayout.BeginHorizontal(GUILayout.ExpandWidth(true), GUILayout.Height(uiEntryHeight), GUILayout.MinHeight(uiEntryHeight));

		GUILayout.FlexibleSpace();

		GUILayout.Label(label, GUILayout.Height(uiEntryHeight), GUILayout.MinHeight(uiEntryHeight));
		GUILayout.Space(5.0f);
		GUILayout.TextField(content, GUILayout.Width(uiWidth * 0.5f), GUILayout.Height(uiEntryHeight), GUILayout.MinHeight(uiEntryHeight));

		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// A single value field centred across the row.
	/// </summary>
	void DisplayEntry(string content)
	{
		GUILayout.BeginHorizontal(GUILayout.ExpandWidth(true), GUILayout.Height(uiEntryHeight), GUILayout.MinHeight(uiEntryHeight));

		GUILayout.FlexibleSpace();

		GUILayout.TextField(content, GUILayout.ExpandWidth(true), GUILayout.Height(uiEntryHeight), GUILayout.MinHeight(uiEntryHeight));

		GUILayout.FlexibleSpace();

		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Centred title inside a box-styled row, unlike DisplaySubTitle, which has no box.
	/// </summary>
	void DisplaySectionTitle(string title)
	{
		GUILayout.BeginHorizontal(GUI.skin.box, GUILayout.ExpandWidth(true), GUILayout.Height(uiEntryHeight), GUILayout.MinHeight(uiEntryHeight));

		GUILayout.FlexibleSpace();

		GUILayout.Label(title, GUILayout.Height(uiEntryHeight), GUILayout.MinHeight(uiEntryHeight));

		GUILayout.FlexibleSpace();

		GUILayout.EndHorizontal();
	}


	void DisplaySubTitle(string title)
	{
		GUILayout.BeginHorizontal(GUILayout.ExpandWidth(true), GUILayout.Height(uiEntryHeight), GUILayout.MinHeight(uiEntryHeight));

		GUILayout.FlexibleSpace();

		GUILayout.Label(title, GUILayout.Height(uiEntryHeight), GUILayout.MinHeight(uiEntryHeight));

		GUILayout.FlexibleSpace();

		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Adds a 5-pixel gap between sections.
	/// </summary>
	void DisplayDivider()
	{
		GUILayout.Space(5);
	}
}
