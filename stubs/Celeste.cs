// A plain stand-in for the game, its engine, mod loader, audio library and hooks: only the members
// the mod calls, keeping what each job's result is read back from. No drawing, sound or physics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Monocle;

namespace Monocle {
public class Entity {
    public Vector2 Position;
    public Entity(Vector2 position) { Position = position; }
    public virtual void Awake(Scene scene) { }
    public virtual void SceneBegin(Scene scene) { }
    public virtual void Update() { }
}
public class Scene {
    public List<Entity> Entities = new();
    public float TimeActive;
    /// <summary>
    /// The entity joins the list at once, unlike Monocle, which holds it until the scene next
    /// updates its lists.
    /// </summary>
    public void Add(Entity entity) => Entities.Add(entity);
    public void Update() {
        TimeActive += Engine.DeltaTime;
        // Every entity updates whether active or not, unlike Monocle, which skips inactive ones.
        foreach (var entity in Entities.ToList()) entity.Update();
    }
    public bool OnInterval(float interval) =>
        Math.Floor(TimeActive / interval) > Math.Floor((TimeActive - Engine.DeltaTime) / interval);
}
public static class Engine {
    public static Scene Scene;
    public static float DeltaTime = 1f / 60f;
}
public class Tracker {
    private readonly Scene scene;
    public Tracker(Scene scene) { this.scene = scene; }
    private IEnumerable<T> All<T>() where T : Entity => scene.Entities.Where(e =>
        e.GetType() == typeof(T) || e.GetType().GetCustomAttribute<TrackedAsAttribute>()?.Type == typeof(T)).Cast<T>();
    public T GetEntity<T>() where T : Entity => All<T>().FirstOrDefault();
    public T GetNearestEntity<T>(Vector2 nearestTo) where T : Entity =>
        All<T>().OrderBy(e => Vector2.Distance(e.Position, nearestTo)).FirstOrDefault();
}
public class TrackedAsAttribute : Attribute {
    public Type Type;
    public TrackedAsAttribute(Type type) { Type = type; }
}
public class Sprite {
    public string Set, Animation;
    public void Play(string id) => Animation = id;
}
public class SpriteBank {
    public void CreateOn(Sprite sprite, string id) => sprite.Set = id;
}
}

namespace Celeste {
public class Session { public HashSet<string> Flags = new(); public bool GetFlag(string flag) => Flags.Contains(flag); }
public class Level : Scene {
    public Session Session = new();
    /// <summary>
    /// A new tracker that scans the entity list is built on each access, where Monocle's scene
    /// keeps a single tracker.
    /// </summary>
    public Tracker Tracker => new(this);
    public BackdropRenderer Foreground = new();
}
public class BackdropRenderer { public List<Backdrop> Backdrops = new(); }
public class Backdrop { public HashSet<string> Tags = new(); }
public class Parallax : Backdrop { public float Alpha = 1f; }
public enum Facings { Right, Left }
public class Player : Entity {
    public static readonly Color NormalHairColor = Color.Red;
    public Facings Facing;
    public bool JustRespawned;
    public Player(Vector2 position) : base(position) { }
}
public class Seeker : Entity {
    public Vector2[] PatrolPoints;
    public Seeker(Vector2 position, Vector2[] patrolPoints) : base(position) { PatrolPoints = patrolPoints; }
}
public enum PlayerSpriteMode { Madeline, Badeline }
public class PlayerSprite : Sprite { public PlayerSpriteMode Mode; }
public class PlayerHair { public Color Color; }
public class BadelineOldsite : Entity {
    public static readonly Color HairColor = Color.Purple;
    protected int index;
    public PlayerSprite Sprite = new();
    public PlayerHair Hair = new();
    public BadelineOldsite(EntityData data, Vector2 offset, int index) : base(data.Position + offset) { this.index = index; }
    // Runs the trail through every hook; innermost, the game's own trail in the chaser's hair colour.
    public override void Update() =>
        On.Celeste.BadelineOldsite.Chain(self => TrailManager.Add(self, self.Hair.Color, 1f, false, false))(this);
}
public static class GFX { public static SpriteBank SpriteBank = new(); }
public class EntityData {
    public Vector2 Position;
    public Dictionary<string, object> Values = new();
    public int Int(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? Convert.ToInt32(v) : defaultValue;
    public float Float(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) ? Convert.ToSingle(v) : defaultValue;
}
public static class TrailManager {
    public static List<Color> Snapshots = new();
    /// <summary>
    /// Only the colour is recorded, while the game draws a fading copy of the entity.
    /// </summary>
    public static void Add(Entity entity, Color color, float duration, bool frozenUpdate, bool useRawDeltaTime) => Snapshots.Add(color);
}
public class EventInstance { public Dictionary<string, float> Parameters = new(); }
public static class Audio {
    public static EventInstance CurrentMusicEventInstance = new();
    /// <summary>
    /// The value is only stored for reading back, rather than passed to FMOD.
    /// </summary>
    public static void SetParameter(EventInstance instance, string param, float value) => instance.Parameters[param] = value;
}
}

namespace Celeste.Mod {
public abstract class EverestModule {
    public abstract void Load();
    public abstract void Unload();
}
}

namespace Celeste.Mod.Entities {
public class CustomEntityAttribute : Attribute {
    public string[] IDs;
    public CustomEntityAttribute(params string[] ids) { IDs = ids; }
}
}

namespace On.Celeste {
public static class BadelineOldsite {
    public delegate void orig_Trail(global::Celeste.BadelineOldsite self);
    public delegate void hook_Trail(orig_Trail orig, global::Celeste.BadelineOldsite self);
    public static event hook_Trail Trail;
    internal static orig_Trail Chain(orig_Trail orig) {
        foreach (hook_Trail hook in Trail?.GetInvocationList() ?? Array.Empty<Delegate>()) {
            var inner = orig;
            orig = self => hook(inner, self);
        }
        return orig;
    }
}
}
