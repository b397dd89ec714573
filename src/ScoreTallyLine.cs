/*
 * Shows one row of a score comparison: a description, both scores counted up on screen by a
 * coroutine, then colours showing the winner, loser or a tie.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ScoreTallyLine : MonoBehaviour {
    public  Text  playerScore;
    public  Text  opponentScore;
    public  Text  description;

    public Color  winColor = Color.green;
    public Color  loseColor = Color.red;
    public Color  tieColor = Color.yellow;

    public bool   higherScoreBetter = true;

    public void Clear( string desc) {
        if(description != null) { description.text = desc; }
        if(playerScore != null) { playerScore.text = string.Empty; }
        if(opponentScore != null) { opponentScore.text = string.Empty; }
    }
		
    //a tally mark counter
    public IEnumerator SetScore( string desc, int myScore, int otherScore, int increment, bool playerLevelVictory, bool doTally = true) {
        // Each frame, both counters rise by increment until each reaches its target; a counter can
        // pass its target by up to increment - 1, so the exact scores are written afterwards.
        if(description != null) { description.text = desc; }

        if (doTally) {
            int myCount = 0;
            int otherCount = 0;
            while (myCount < myScore  || otherCount < otherScore ) {
                //update totals on screen
                if (myCount < myScore) {
                    myCount += increment;
                }
                if (otherCount < otherScore) {
                    otherCount += increment;
                }
                SetScoreText(myCount, otherCount);
                yield return new WaitForEndOfFrame();
            }

            SetScoreText(myScore, otherScore);
        }

        //set color after animation
        if (!playerLevelVictory) {
            // A lost level colours the player as loser whatever the scores, and colours are set
            // even when no tally runs.
            playerScore.color = loseColor;
            opponentScore.color = winColor;
        }
        else if ( (higherScoreBetter) ? (myScore > otherScore) : (myScore < otherScore)) {
            playerScore.color = winColor;
            opponentScore.color = loseColor;
        }
        else if ( (higherScoreBetter ) ? (otherScore > myScore) : (otherScore < myScore) ) {
            playerScore.color = loseColor;
            opponentScore.color = winColor;
        }
        else { //tie
            playerScore.color = tieColor;
            opponentScore.color = tieColor;
        }

        yield return null;
    }

    private void SetScoreText(int myScore, int otherScore) {
        if(playerScore != null) { playerScore.text = myScore.ToString("N0"); }
        if(opponentScore != null) { opponentScore.text = otherScore.ToString("N0"); }
    }
}
