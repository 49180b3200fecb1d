using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fuel runs. When the rest between waves starts (the window to dash into the dark for fuel) it
/// places chests in the dark past the light's visible edge, in near, mid and far depth bands,
/// deeper by <see cref="SpawnOffset"/>. Reaching one feeds the fire
/// (<see cref="LightController.Radius"/>), publishes <see cref="FuelCollected"/> and removes the
/// chest. Chests belong to their rest: the ones left go out when the next wave starts.
/// </summary>
public class FuelSpawner : MonoBehaviour
{
    [Header("Chests per rest")]
    [Tooltip("Near chests (tier 0) placed at each rest.")]
    [SerializeField] private int nearCount = 2;
    [Tooltip("Mid chests (tier 1) placed at each rest.")]
    [SerializeField] private int midCount = 1;
    [Tooltip("Far chests (tier 2) placed at each rest.")]
    [SerializeField] private int farCount = 1;
    [Tooltip("Chance that a far chest is the special kind (counts toward the deep-dark achievement at any depth).")]
    [SerializeField, Range(0f, 1f)] private float specialChance = 0.25f;

    [Header("Depth bands (units beyond the light's visible edge, plus SpawnOffset)")]
    [Tooltip("Near band: min (x) and max (y) depth.")]
    [SerializeField] private Vector2 nearBand = new Vector2(1f, 2.5f);
    [Tooltip("Mid band: min (x) and max (y) depth.")]
    [SerializeField] private Vector2 midBand = new Vector2(3f, 5f);
    [Tooltip("Far band: min (x) and max (y) depth.")]
    [SerializeField] private Vector2 farBand = new Vector2(6f, 8f);
    [Tooltip("Extra depth for every band at the start of a run; DifficultyDirector deepens it as the run goes on.")]
    [SerializeField] private float startSpawnOffset = 0f;

    [Header("Worth (feeds LightController.Radius)")]
    [Tooltip("Light radius a near chest adds.")]
    [SerializeField] private float nearGain = 0.5f;
    [Tooltip("Light radius a mid chest adds.")]
    [SerializeField] private float midGain = 1f;
    [Tooltip("Light radius a far chest adds.")]
    [SerializeField] private float farGain = 1.6f;
    [Tooltip("Light radius a special far chest adds.")]
    [SerializeField] private float specialGain = 2.4f;

    [Header("Pickup")]
    [Tooltip("Planar distance from the hero at which a chest counts as reached.")]
    [SerializeField] private float pickupRadius = 1f;

    private readonly List<FuelContainer> active = new List<FuelContainer>(8);
    private RunContext ctx;
    private float spawnOffset;
    private System.Action<WaveRestStarted> onRest;
    private System.Action<WaveStarted> onWave;

    /// <summary>The chests waiting to be reached.</summary>
    public IReadOnlyList<FuelContainer> Active => active;

    /// <summary>Extra depth added to every band (DifficultyDirector deepens it).</summary>
    public float SpawnOffset
    {
        get => spawnOffset;
        set => spawnOffset = value;
    }

    public void Init(RunContext context)
    {
        ctx = context;
        ClearAll();
        // A repeated Init leaves exactly one handler of each.
        Unsubscribe();
        onRest = OnRestStarted;
        onWave = OnWaveStarted;
        EventBus.Subscribe(onRest);
        EventBus.Subscribe(onWave);
    }

    /// <summary>Removes every chest and puts the depth back to the run's start (a fresh run).</summary>
    public void ClearAll()
    {
        RemoveChests();
        spawnOffset = startSpawnOffset;
    }

    private void OnRestStarted(WaveRestStarted evt)
    {
        RemoveChests();
        if (ctx == null || ctx.Light == null) return;
        Place(0, nearCount, nearBand, nearGain);
        Place(1, midCount, midBand, midGain);
        Place(2, farCount, farBand, farGain);
    }

    private void OnWaveStarted(WaveStarted evt) => RemoveChests();

    private void Place(int tier, int count, Vector2 band, float gain)
    {
        Vector3 centre = ctx.Light.transform.position;
        for (int i = 0; i < count; i++)
        {
            float angle = Random.value * Mathf.PI * 2f;
            float dist = ctx.Light.VisibleRadius + spawnOffset + Random.Range(band.x, band.y);
            var pos = new Vector3(centre.x + Mathf.Cos(angle) * dist, 0f, centre.z + Mathf.Sin(angle) * dist);
            bool special = tier == 2 && Random.value < specialChance;
            active.Add(FuelContainer.Create(transform, pos, tier, special, special ? specialGain : gain));
        }
    }

    private void Update()
    {
        if (ctx == null || ctx.Hero == null) return;
        Vector3 hero = ctx.Hero.position;
        // Backwards, because a collect removes from the list.
        for (int i = active.Count - 1; i >= 0; i--)
        {
            Vector3 p = active[i].WorldPos;
            float dx = p.x - hero.x;
            float dz = p.z - hero.z;
            if (dx * dx + dz * dz <= pickupRadius * pickupRadius) Collect(i);
        }
    }

    private void Collect(int index)
    {
        FuelContainer chest = active[index];
        Vector3 pos = chest.WorldPos;
        float depth = 0f;
        if (ctx.Light != null)
        {
            // Depth is measured before the fire grows: how far past the lit edge the hero went.
            Vector3 c = ctx.Light.transform.position;
            depth = Mathf.Max(0f, new Vector2(pos.x - c.x, pos.z - c.z).magnitude - ctx.Light.VisibleRadius);
            ctx.Light.Radius += chest.Gain;
        }
        AudioManager.Ignition(1f);
        active.RemoveAt(index);
        Destroy(chest.gameObject);
        EventBus.Publish(new FuelCollected
        {
            Position = pos,
            Depth = depth,
            Special = chest.Special,
            TypeName = chest.TypeName,
            Tier = chest.Tier,
        });
    }

    private void RemoveChests()
    {
        for (int i = 0; i < active.Count; i++)
        {
            if (active[i] != null) Destroy(active[i].gameObject);
        }
        active.Clear();
    }

    private void Unsubscribe()
    {
        if (onRest != null) EventBus.Unsubscribe(onRest);
        if (onWave != null) EventBus.Unsubscribe(onWave);
        onRest = null;
        onWave = null;
    }

    private void OnDestroy() => Unsubscribe();
}
