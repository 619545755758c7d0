using System.Linq;
using Celeste;
using Celeste.Mod.ZucchiniContest4;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

// One class: the tests share the engine's static state.
public class JobTests {
    /// <summary>
    /// Engine.Scene is set because Run updates whatever scene is current. Start calls Awake but
    /// never SceneBegin, which the timer test calls itself.
    /// </summary>
    static Level Start(Level level, params Entity[] entities) {
        Engine.Scene = level;
        level.Entities.AddRange(entities);
        foreach (var entity in entities) entity.Awake(level);
        return level;
    }
    static void Run(int frames) {
        for (int i = 0; i < frames; i++) Engine.Scene.Update();
    }
    static MadelineChaser Chaser(int index, Vector2 position) =>
        new(new EntityData { Position = position, Values = { ["index"] = index } }, Vector2.Zero);
    /// <summary>
    /// Throws KeyNotFoundException if nothing has set the parameter yet.
    /// </summary>
    static float Progress => Audio.CurrentMusicEventInstance.Parameters["progress"];

    [Fact]
    public void ChaserLooksLikePlayerAndTakesOtherLookWhileCold() {
        var chaser = Chaser(3, Vector2.Zero);
        var level = Start(new Level(), chaser);
        var player = (PlayerSpriteMode.Madeline, "player", Color.Lerp(Player.NormalHairColor, Color.White, 0.5f));
        Assert.Equal(player, (chaser.Sprite.Mode, chaser.Sprite.Set, chaser.Hair.Color));
        level.Session.Flags.Add("cold");
        Run(1);
        Assert.Equal((PlayerSpriteMode.Badeline, "badeline", Color.Lerp(BadelineOldsite.HairColor, Color.White, 0.5f)),
            (chaser.Sprite.Mode, chaser.Sprite.Set, chaser.Hair.Color));
        level.Session.Flags.Remove("cold");
        Run(1);
        Assert.Equal(player, (chaser.Sprite.Mode, chaser.Sprite.Set, chaser.Hair.Color));
        // In the stub, this lookup finds the chaser only if its type is marked TrackedAs
        // BadelineOldsite.
        Assert.Same(chaser, level.Tracker.GetEntity<BadelineOldsite>());
    }

    [Fact]
    public void ModuleTrailOnlyForChaserInPlayerLookWhileLoaded() {
        var module = new ZucchiniContest4Module();
        module.Load();
        var chaser = Chaser(3, Vector2.Zero);
        var level = Start(new Level(), chaser);
        // Snapshots is static, so it is emptied before counting.
        TrailManager.Snapshots.Clear();
        // 63 frames are 1.05 s of scene time, and exactly ten snapshots in Badeline's hair colour
        // are expected, not in the chaser's own.
        Run(63);
        Assert.Equal(Enumerable.Repeat(BadelineOldsite.HairColor, 10), TrailManager.Snapshots);
        level.Session.Flags.Add("cold");
        Run(2);
        Assert.Equal(Color.Lerp(BadelineOldsite.HairColor, Color.White, 0.5f), TrailManager.Snapshots.Last());
        level.Session.Flags.Remove("cold");
        module.Unload();
        Run(2);
        // After Unload, only the stub's innermost trail runs, in the chaser's hair colour.
        Assert.Equal(chaser.Hair.Color, TrailManager.Snapshots.Last());
    }

    [Fact]
    public void TimerRampsMusicAndSpookyLayersUntilMaxTime() {
        var player = new Player(Vector2.Zero) { JustRespawned = true };
        var timer = new Timer(new EntityData { Values = { ["maxTime"] = 1f, ["maxTimeMusic"] = 2f, ["startProgression"] = 4f } }, Vector2.Zero);
        Parallax spooky = new() { Tags = { "spooky" } }, plain = new();
        var level = new Level();
        level.Foreground.Backdrops.AddRange(new[] { spooky, plain });
        Start(level, player, timer);
        // While JustRespawned is set, neither progress nor the spooky alpha moves off zero.
        Run(30);
        Assert.Equal((0f, 0f), (Progress, spooky.Alpha));
        player.JustRespawned = false;
        // 330 frames are 5.5 s. The untagged layer must stay at alpha 1.
        Run(330);
        Assert.Equal(8f, Progress, 0.1);
        Assert.Equal(0.25f, spooky.Alpha, 0.01);
        Assert.Equal(1f, plain.Alpha);
        // SceneBegin returns progress to the startProgression of 4.
        timer.SceneBegin(level);
        Run(1);
        Assert.Equal(4f, Progress, 0.1);
        Assert.Equal(0f, spooky.Alpha, 0.01);
    }

    [Fact]
    public void SeekersComeAfterTimeIsUpAtNearestChaserOrBehindPlayer() {
        var player = new Player(new Vector2(100, 50)) { Facing = Facings.Left };
        var level = Start(new Level(), player, new Timer(new EntityData { Values = { ["maxTime"] = 4f } }, Vector2.Zero));
        Run(420);
        var seeker = Assert.Single(level.Entities.OfType<Seeker>());
        // The player faces left, so the seeker appears behind them, 80 px right and 8 px up.
        Assert.Equal(new Vector2(180, 42), seeker.Position);
        Assert.Equal(new[] { player.Position, player.Position }, seeker.PatrolPoints);
        level.Add(new BadelineOldsite(new EntityData { Position = new Vector2(300, 50) }, Vector2.Zero, 0));
        level.Add(Chaser(0, new Vector2(90, 50)));
        Run(198);
        seeker = level.Entities.OfType<Seeker>().Last();
        Assert.Equal(2, level.Entities.OfType<Seeker>().Count());
        // The chaser at (90, 50) is 10 px from the player and the plain BadelineOldsite 200 px.
        // The new seeker appears 8 px above the chaser and patrols to 8 px above the player.
        Assert.Equal(new[] { new Vector2(90, 42), new Vector2(90, 50), new Vector2(100, 42) }, seeker.PatrolPoints.Prepend(seeker.Position));
    }
}
