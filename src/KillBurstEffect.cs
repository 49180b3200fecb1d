using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Run skill: every kill bursts. Each enemy still alive within the radius of the death position
/// takes <c>rank * ctx.Skills.AmountOfEffect(KillBurst)</c> damage; the radius is the node's second
/// parameter (<c>AmountOfEffect2</c>), 0 falling back to <see cref="DefaultRadius"/>.
/// </summary>
public class KillBurstEffect : RunEffect
{
    const float DefaultRadius = 2f;

    readonly List<Enemy> buffer = new List<Enemy>();
    int rank;

    public override void Activate(RunContext context)
    {
        base.Activate(context);
        EventBus.Subscribe<EnemyDied>(OnEnemyDied);
    }

    public override void Deactivate()
    {
        EventBus.Unsubscribe<EnemyDied>(OnEnemyDied);
    }

    public override void OnRank(int rank) { this.rank = rank; }

    void OnEnemyDied(EnemyDied e)
    {
        if (ctx == null || ctx.Enemies == null || ctx.Skills == null) return;
        // Example: rank 2 with an amount of 10 deals 20 to each enemy in the burst.
        float damage = rank * ctx.Skills.AmountOfEffect(ReactiveEffectKind.KillBurst);
        if (damage <= 0f) return;
        float r = ctx.Skills.AmountOfEffect2(ReactiveEffectKind.KillBurst);
        float radius = r > 0f ? r : DefaultRadius;
        // No self to exclude: the dead enemy is skipped by its IsDead check.
        ctx.Enemies.QueryNeighbors(null, new Vector2(e.Position.x, e.Position.z), radius, buffer);
        for (int i = 0; i < buffer.Count; i++)
        {
            Enemy enemy = buffer[i];
            if (enemy == null || enemy.IsDead) continue;
            enemy.TakeDamage(damage);
        }
        buffer.Clear();
    }
}
