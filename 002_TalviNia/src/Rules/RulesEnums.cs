/*
 * Enums shared by the rules engine for teams, camera setup, mesh merging, comparisons, condition
 * lists, copy operations, loot, modifiers, node states, status handling, targeting and effects.
 * Each enum's zero member is what an unset field holds; for AllegianceTeam that is FreeForAll, not
 * the first-listed Neutral.
 */
namespace Rules
{
    /// <summary>
    /// Team values are single bits, so teams combine with bitwise OR, for example Team1 | Team3 =
    /// 5; Neutral has all 32 bits set and so overlaps every team, while FreeForAll has none.
    /// </summary>
    public enum AllegianceTeam : uint
    {
        Neutral = 0xFFFFFFFF,
        FreeForAll = 0,
        Team1 = 1,
        Team2 = 2,
        Team3 = 4,
        Team4 = 8,
        Team5 = 16,
        Team6 = 32,
        Team7 = 64,
        Team8 = 128,
    }

    public enum CameraBlendMode
    {
        DEFAULT,
        INHERIT,
        COPY_FROM_SCENE_CAMERA,
    }

    public enum CameraPolicyType
    {
        FOLLOW,
        ANIMATED,
        FIXED,
        ORBIT,
        SPLINE,
    }

    public enum CombineMeshMode
    {
        NONE,
        COMPOSITE_NONE,
        BY_TARGET_MATERIAL,
        BY_UNIQUE_SOURCE_MATERIALS,
        BY_SOURCE_MATERIALS,
    }

    public enum Comparison
    {
        NONE,
        GT,
        LT,
        EQ,
        NE,
        GTE,
        LTE,
        RNG,
    }

    /// <summary>
    /// NAND and NOR are the negations of AND and OR over the same list.
    /// </summary>
    public enum ConditionListType
    {
        AND,
        OR,
        NAND,
        NOR,
    }

    public enum CopyChangeCollectionOperation
    {
        APPEND,
        REPLACE,
    }

    /// <summary>
    /// REPLACE is 0 here, while APPEND is 0 in CopyChangeCollectionOperation, so an unset
    /// collection copy appends.
    /// </summary>
    public enum CopyChangeOperation
    {
        REPLACE,
        ADD,
        SUB,
        MUL,
        DIV,
        CLEAR,
        REMOVE,
    }

    /// <summary>
    /// Shares the name Direction with AnimationOrTween.Direction, so code importing both namespaces
    /// must qualify which one it means.
    /// </summary>
    public enum Direction
    {
        CENTER,
        FRONT,
        BACK,
        ABOVE,
        BELOW,
    }

    public enum LootOperation
    {
        GIVE_ALL,
        CHOOSE,
    }

    public enum LootTargetType
    {
        SELF,
        TARGET,
    }

    /// <summary>
    /// None is 0, and the values are positional, so inserting a member mid-list shifts every later
    /// value wherever they are stored as numbers.
    /// </summary>
    public enum ModifierType
    {
        None,
        Health,
        Power,
        Armor,
        Damage,
        DamageMultiplier,
        Heal,
        HealPerKill,
        ArmorPiercing,
        BigHitDamageDone,
        HugeHitDamageDone,
        XPBonus,
        LootValue,
        HealthPercent,
        ArmorPercent,
        PowerPercent,
        DamageReceivedPercent,
        NormalDamageDonePercent,
        BigHitDamageDonePercent,
        WeakHitDamageDonePercent,
        HugeHitDamageDonePercent,
        BigHitChance,
        WeakHitChance,
        HugeHitChance,
        Block,
        Deflect,
        Reflect,
        LootValuePercent,
        XPPercent,
        Speed,
        SpeedPercent,
        Stun,
        IgnoreGravity,
        Cooldown,
        CameraHorizontalShakeAmp,
        CameraHorizontalShakeSpeed,
        CameraVerticalShakeAmp,
        CameraVerticalShakeSpeed,
        Sunlight,
        Soil,
        Moisture,
        Temperature,
        CanopyTreeSupport,
        TopSpeed,
        TurnAcceleration,
        JumpAcceleration,
        TurnAssist,
        JumpAssist,
        JumpDisable,
        RetreatEnabled,
        MeleeDamage,
        MeleeArmorPiercing,
        RangedDamage,
        RangedArmorPiercing,
        LootFind,
        ScoreEarnedPercent,
        Invulnerable,
        LifeStealPercent,
        ProjectilePenetration,
        ProjectileSpeedPercent,
        WeaponChargeTimePercent,
    }

    public enum MovementType
    {
        CHARACTER_CONTROLLER,
        RIGIDBODY,
    }

    public enum NodeState
    {
        HIDDEN,
        AVAILABLE,
        UNAVAILABLE,
        CURRENT,
        COLLECT,
        COOLDOWN,
    }

    /// <summary>
    /// NONE is 3, not 0, so an unset layer is DEFAULT rather than NONE.
    /// </summary>
    public enum PrefabGroupLayer
    {
        DEFAULT,
        BACKGROUND,
        GAMEPLAY,
        NONE,
    }

    public enum PrefabOrderType
    {
        FIXED,
        RANDOM,
    }

    public enum RelationshipType
    {
        NONE,
        ENEMY,
        ALLY,
    }

    /// <summary>
    /// Shares NONE, GT and LT with Comparison at the same values 0, 1 and 2, but is a separate
    /// type, so moving a value between them needs a cast.
    /// </summary>
    public enum SortComparison
    {
        NONE,
        GT,
        LT,
    }

    public enum StatusAffect
    {
        NONE,
        RESET_STATUS_DURATION,
        INC_STATUS_DURATION,
        RESET_STATUS_COOLDOWN,
        INC_STATUS_COOLDOWN,
        SET_STATUS_COOLDOWN,
        STATUS_EVENT,
        EXPIRE_STATUS,
        REMOVE_STATUS,
        SET_STATUS_VALUE,
        INC_STATUS_VALUE,
        COPY_STATUS,
        MOVE_STATUS,
    }

    public enum StatusCombine
    {
        NONE,
        MAX,
        REPLACE,
        MIN,
        SUM,
    }

    public enum StatusField
    {
        NONE,
        DURATION,
        VALUE,
        FIRST_MODIFIER,
    }

    public enum TargetType
    {
        NONE,
        SELF,
        SELECTED,
        RULE_TARGET,
        INSTANCE_CONTROLLER,
        STATUS_CREATOR,
        PARENT,
        CALLER,
    }

    public enum VFXPlayType
    {
        ONE_SHOT,
        LOOP,
    }
}
