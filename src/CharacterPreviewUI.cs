/*
 * Keeps the character given to Init for display; UpdateDisplay draws nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterPreviewUI : BaseWidgetUI {

	protected CharacterJaltaria charToShow;
	
	public override void Init(CharacterJaltaria c, LevelDetails l, Dictionary<string, string> parms){
		charToShow = c;
	}
	public override void UpdateDisplay(){

	}
}
