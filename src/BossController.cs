/*
 * NPC controller for bosses that passes each lifecycle step (init, reset, AI toggling, death) on
 * to its BossComponent parts after running its own base step.
 */
using UnityEngine;

public class BossController : NPCController
{
  public BossComponent[] components;

  public override bool IsBoss { get { return true; } }

  public override void Init()
  {
    // Parts are initialized only while the controller is not yet initialized. BossComponent.Init
    // subscribes with +=, so a second call would add every handler again.
    if (initialized)
    {
      base.Init();
      return;
    }

    base.Init();
    foreach (BossComponent component in components)
    {
      component.Init(this);
    }
  }

  protected override void DisableAI()
  {
    base.DisableAI();
  }

  protected override void EnableAI()
  {
    base.EnableAI();
  }

  protected override void ResetRuntime()
  {
    base.ResetRuntime();
    foreach (BossComponent component in components)
    {
      component.ResetRuntime();
    }
  }

  public override void EnableAI(bool aiEnabled, bool rendererEnabled, bool instantDisable = true)
  {
    base.EnableAI(aiEnabled, rendererEnabled, instantDisable);
    foreach (BossComponent component in components)
    {
      component.EnableAI(aiEnabled, rendererEnabled);
    }
  }

  protected override void Died()
  {
    base.Died();
    foreach (BossComponent component in components)
    {
      component.BossDied();
    }
  }
}
