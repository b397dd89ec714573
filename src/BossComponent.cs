/*
 * Boss part that feeds its own stat changes into its owning BossController. Init, called by the
 * controller, sets up the part's stats at the current bot level and subscribes to health, slammed,
 * weakened and colliding changes. Health loss is forwarded to the parent as damage, slammed and
 * weakened values are moved onto the parent's stats, and the colliding stat decides whether the
 * part's collider is a trigger. The other virtual hooks are empty and left for subclasses.
 */
using UnityEngine;

public class BossComponent : MonoBehaviour
{
  protected StatBase.StatIntValueTransient health;
  protected StatBase.StatIntValue maxHealth;

  [SerializeField]
  protected bool isOptional = false;

  [SerializeField]
  protected bool isTrueDeath = false;

  [SerializeField]
  protected bool passDamageToParent = true;

  public BossController Parent { get; protected set; }
  public StatCharacterJaltaria Stats { get; protected set; }
  public bool IsOptional { get { return isOptional; } }
  public bool IsTrueDeath { get { return isTrueDeath; } }
  public bool PassDamageToParent { get { return passDamageToParent; } }
  public int Health { get { return health.IntValue; } }

  public virtual void Init(BossController owner)
  {
    Parent = owner;
    Stats = GetComponent<StatCharacterJaltaria>();

    // Stats are initialized at the level's bot level, or at 0 when no Level instance exists.
    Stats.Init(Level.Instance != null ? Level.Instance.BotLevel : 0);
    health = Stats.GetIntStatValue(StatCharacter.healthLabel) as StatBase.StatIntValueTransient;
    maxHealth = Stats.GetIntStatValue(StatCharacter.maxHealthLabel);
    health.OnStatChanged += OnHealthChanged;

    Stats.slammed.OnStatChanged += OnSlammedStatChanged;
    Stats.weakened.OnStatChanged += OnWeakenedStatChanged;

    Stats.colliding.OnStatChanged += OnCollidingStatChanged;
    // Runs once with the current value so the collider's trigger state matches the stat before any
    // change event fires.
    OnCollidingStatChanged(0, Stats.colliding.IntValue, 1);
  }

  public virtual void ResetRuntime()
  {
  }

  public virtual void EnableAI(bool aiEnabled, bool rendererEnabled)
  {
  }

  protected virtual void OnHealthChanged(int delta, int newValue, int maxValue)
  {
    // Forwards only a loss, and only when health was above zero before it (newValue - delta). For
    // example, 10 to 4 gives delta -6, the previous value is 10, and the parent takes 6 damage.
    if (passDamageToParent && delta < 0 && (newValue - delta) > 0)
    {
      Parent.TakeDamage(null, StatWeapon.DamageTypes.NONE, -delta, true);
    }
  }

  // Pass status effects through to the parent controller
  protected virtual void OnSlammedStatChanged(int delta, int newValue, int maxValue)
  {
    // Copies this part's slammed value to the parent's stat and then clears the part's own value.
    Parent.Stats.slammed.IntAdd = newValue;
    Stats.slammed.IntAdd = 0;
  }

  // Pass status effects through to the parent controller
  protected virtual void OnWeakenedStatChanged(int delta, int newValue, int maxValue)
  {
    Parent.Stats.weakened.IntAdd = newValue;
    Stats.weakened.IntAdd = 0;
  }

  protected virtual void OnCollidingStatChanged(int delta, int newValue, int maxValue)
  {
    // A value of 0 or below makes the collider a trigger, so it no longer blocks physically. For
    // example, 1 gives a solid collider and 0 gives a trigger.
    GetComponent<Collider>().isTrigger = (newValue <= 0);
  }

  public virtual void BossDied()
  {
  }
};
