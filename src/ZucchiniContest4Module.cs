/*
 * Adds a chaser that runs Badeline's old-site chase but switches between Madeline and Badeline
 * looks with the session flag "cold". It also adds a timer that ramps the music "progress"
 * parameter and the fade of "spooky"-tagged foreground parallax layers, then spawns seekers on an
 * interval. A module hook replaces the chaser's trail while it looks like Madeline. The timer
 * spawns seekers from the nearest tracked BadelineOldsite, and TrackedAs makes the chaser count as
 * one.
 */
using Celeste.Mod.Entities;
using Monocle;
using System;
using Celeste;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.ZucchiniContest4;

[CustomEntity("ZucchiniContest2024/Map_Author/MadelineChaser")]
[TrackedAs(typeof(BadelineOldsite))]
public class MadelineChaser : BadelineOldsite {
    /// <summary>
    /// Holds the sprite set now loaded, so Update rebuilds the sprite only when the flag changes
    /// rather than every frame.
    /// </summary>
    PlayerSpriteMode curr;
    public MadelineChaser(EntityData data, Vector2 offset) : base(data, offset, data.Int("index", 0)) {
        Sprite.Mode = curr = PlayerSpriteMode.Madeline;
        GFX.SpriteBank.CreateOn(Sprite, "player");
        Sprite.Play("fallSlow");
        // Hair lightens with index; for example, index 3 gives a color halfway between the normal
        // hair color and white.
        Hair.Color = Color.Lerp(Player.NormalHairColor, Color.White, index / 6f);
    }
    public override void Update() {
        base.Update();
        Level level = Engine.Scene as Level;
        if(level != null) {
            // A flag change in either direction swaps the sprite bank and hair tint; if nothing
            // changes, the current look is kept.
            bool cold = level.Session.GetFlag("cold");
            if(cold && curr == PlayerSpriteMode.Madeline) {
                Sprite.Mode = curr = PlayerSpriteMode.Badeline;
                GFX.SpriteBank.CreateOn(Sprite, "badeline");
                Hair.Color = Color.Lerp(BadelineOldsite.HairColor, Color.White, index / 6f);
            }
            else if(!cold && curr == PlayerSpriteMode.Badeline) {
                Sprite.Mode = curr = PlayerSpriteMode.Madeline;
                GFX.SpriteBank.CreateOn(Sprite, "player");
                Hair.Color = Color.Lerp(Player.NormalHairColor, Color.White, index / 6f);
            }
        }
    }
}
[CustomEntity("ZucchiniContest2024/Map_Author/Timer")]
public class Timer : Entity {
    /// <summary>
    /// The counter holds seconds of live play since the reset and stops rising once it reaches
    /// maxTime.
    /// </summary>
    private float maxTime, maxTimeMusic, startProgression, counter = 0f;
    private List<Backdrop> bd;
    public Timer(EntityData data, Vector2 offset) : base(data.Position + offset) {
        maxTime = data.Float("maxTime", 10f);
        // Without its own value, the music ramp lasts as long as the timer itself.
        maxTimeMusic = data.Float("maxTimeMusic", maxTime);
        startProgression = data.Float("startProgression", 0f);
    }

    public override void Awake(Scene scene) {
        base.Awake(scene);
        counter = 0f;
        // Resets the music to the start of the ramp and hides every spooky layer until time
        // passes.
        Audio.SetParameter(Audio.CurrentMusicEventInstance, "progress", 0);
        Level lvl = Engine.Scene as Level;
        if(lvl == null) return;
        bd = lvl.Foreground.Backdrops.Where(b => {
            Parallax p = b as Parallax;
            return p != null && p.Tags != null && p.Tags.Contains("spooky");
        }).ToList();
        foreach(Parallax p in bd) {
            p.Alpha = 0f;
        }
    }
    public override void SceneBegin(Scene scene) {
        base.SceneBegin(scene);
        // Runs the same reset when the scene begins.
        base.Awake(scene);
        counter = 0f;
        Audio.SetParameter(Audio.CurrentMusicEventInstance, "progress", 0);
        Level lvl = Engine.Scene as Level;
        if(lvl == null) return;
        bd = lvl.Foreground.Backdrops.Where(b => {
            Parallax p = b as Parallax;
            return p != null && p.Tags != null && p.Tags.Contains("spooky");
        }).ToList();
        foreach(Parallax p in bd) {
            p.Alpha = 0f;
        }
    }
    public override void Update()
    {
        base.Update();
        Level lvl = Engine.Scene as Level;
        // Gathers the spooky layers here if neither reset step has gathered them yet.
        if(bd == null) bd = lvl.Foreground.Backdrops.Where(b => {
            Parallax p = b as Parallax;
            return p != null && p.Tags != null && p.Tags.Contains("spooky");
        }).ToList();
        Player player = lvl?.Tracker.GetEntity<Player>();
        // Time does not advance while the player has just respawned.
        if(lvl != null && player != null && !player.JustRespawned && counter < maxTime) {
            counter += Engine.DeltaTime;
            // For example, with maxTimeMusic 10, counter 5 and startProgression 0, progress is
            // 0.5, the music parameter is 6 and layer alpha is 0.25.
            float progress = MathHelper.Min(counter / maxTimeMusic, 1f);
            Audio.SetParameter(Audio.CurrentMusicEventInstance, "progress", startProgression + (12f - startProgression) * progress);
            if(bd != null) foreach(Parallax p in bd) {
                p.Alpha = 0.5f * progress;
            }
        }
        // Once time has run out, a seeker spawns every 3.3 seconds.
        if(lvl != null && player != null && counter >= maxTime && Engine.Scene.OnInterval(3.3f)) {
            BadelineOldsite badeline = lvl.Tracker.GetNearestEntity<BadelineOldsite>(player.Position);
            // The seeker appears 8 pixels above the nearest chaser and patrols between that chaser
            // and the player.
            if(badeline != null) lvl.Add(new Seeker(badeline.Position + new Vector2(0f, -8f), new Vector2[] {
                badeline.Position,
                player.Position + new Vector2(0f, -8f)
            }));
            else lvl.Add(new Seeker(player.Position + new Vector2((player.Facing == Facings.Left ? 80 : -80), -8f), new Vector2[] {
                player.Position,
                player.Position
            }));
        }
    }
}
public class ZucchiniContest4Module : EverestModule {
    public static ZucchiniContest4Module Instance { get; private set; }

    public ZucchiniContest4Module() {
        Instance = this;
    }

    public override void Load() {
        // Unload removes this hook again.
        On.Celeste.BadelineOldsite.Trail += BadelineOldsite_Trail;
    }

    public override void Unload() {
        On.Celeste.BadelineOldsite.Trail -= BadelineOldsite_Trail;
    }

    private void BadelineOldsite_Trail(On.Celeste.BadelineOldsite.orig_Trail orig, BadelineOldsite self) {
        // A chaser that looks like Madeline gets a Badeline-colored trail every 0.1 seconds in
        // place of the original trail.
        if(self is MadelineChaser && self.Sprite.Mode == PlayerSpriteMode.Madeline) {
            if(Engine.Scene.OnInterval(0.1f)) TrailManager.Add(self, BadelineOldsite.HairColor, 1f, false, false);
        } else orig(self);
    }
}
