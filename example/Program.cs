// Does the game's part: loads the mod, places its entities by map name, runs 12 s of play.
using System;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.ZucchiniContest4;
using Microsoft.Xna.Framework;
using Monocle;

var module = new ZucchiniContest4Module();
module.Load();
var level = new Level();
Engine.Scene = level;
Parallax spooky = new() { Tags = { "spooky" } }, plain = new();
level.Foreground.Backdrops.AddRange(new[] { spooky, plain });
level.Add(new Player(new Vector2(480, 90)));
Entity Place(string name, EntityData data) {
    // First throws if no type carries the ID. The offset is added to the data position, so the
    // chaser starts at (40, 90) + (320, 0) = (360, 90).
    var entity = (Entity)Activator.CreateInstance(typeof(ZucchiniContest4Module).Assembly.GetTypes().First(t =>
        t.GetCustomAttribute<CustomEntityAttribute>()?.IDs.Contains("ZucchiniContest2024/Map_Author/" + name) == true),
        data, new Vector2(320, 0));
    level.Add(entity);
    return entity;
}
var chaser = (MadelineChaser)Place("MadelineChaser", new EntityData { Position = new(40, 90), Values = { ["index"] = 2 } });
Place("Timer", new EntityData { Values = { ["maxTime"] = 6f, ["maxTimeMusic"] = 4f, ["startProgression"] = 2f } });
foreach (var entity in level.Entities) entity.Awake(level);
foreach (var entity in level.Entities) entity.SceneBegin(level);
for (int frame = 1; frame <= 12 * 60; frame++) {
    if (frame == 3 * 60) level.Session.Flags.Add("cold");
    if (frame == 5 * 60) level.Session.Flags.Remove("cold");
    level.Update();
    var seekers = level.Entities.OfType<Seeker>();
    // The progress parameter is read with the dictionary indexer, which throws if the mod has not
    // set it by the first second.
    if (frame % 60 == 0) Console.WriteLine($"{frame / 60,2}s progress {Audio.CurrentMusicEventInstance.Parameters["progress"]:0.00}"
        + $" alpha {spooky.Alpha:0.00}/{plain.Alpha:0.00} chaser {chaser.Sprite.Set} {chaser.Hair.Color} trail"
        + $" {TrailManager.Snapshots.Count} {TrailManager.Snapshots.LastOrDefault()} seekers {seekers.Count()} {seekers.LastOrDefault()?.Position}");
}
module.Unload();
