/*
 * Turns per-hit controller collision reports into enter, stay and exit calls on its parent,
 * tracking one controller at a time. A hit from a different controller while one is tracked is not
 * reported. Exit is decided in Update, so hits must arrive before this component's Update in the
 * same frame.
 */
using UnityEngine;

public class ControllerCollisionListener : MonoBehaviour {
  protected int lastCollisionFrame;
  protected EntityControllerBase lastCollisionController;
  protected ControllerColliderHit lastCollisionHit;

  protected IControllerCollisionListenerParent parent;
  public IControllerCollisionListenerParent Parent {
    get {
      return parent;
    }
    set {
      parent = value;
    }
  }

  /// <summary>
  /// Only a hit the parent validates starts tracking, yet every hit refreshes the frame stamp.
  /// </summary>
  public void OnControllerCollision( EntityControllerBase controller, ControllerColliderHit hit ) {
    if ( lastCollisionController == controller ) {
      //If the controller that hit us is the same that hit us last time, then stay
      if ( parent != null && parent.ValidateControllerCollisionEvent( controller, hit ) ) {
        parent.OnControllerCollisionStay( controller, hit );
      }
    }
    else if ( lastCollisionController == null ) {
      //If no other controller has been colliding, then we are entering
      if ( parent != null && parent.ValidateControllerCollisionEvent( controller, hit ) ) {
        parent.OnControllerCollisionEnter( controller, hit );
        lastCollisionController = controller;
        lastCollisionHit = hit;
      }
    }

    lastCollisionFrame = Time.frameCount;
  }

  public void Update() {
    if ( lastCollisionController != null ) {
      if ( lastCollisionFrame != Time.frameCount || !parent.ValidateControllerCollisionEvent( lastCollisionController, lastCollisionHit ) ) {
        if ( parent != null ) {
          parent.OnControllerCollisionExit( lastCollisionController, lastCollisionHit );
          lastCollisionFrame = 0;
          lastCollisionController = null;
          lastCollisionHit = null;
        }
      }
    }
  }
}
