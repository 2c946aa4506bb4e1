// The start: plays the engine's part for one scene. The player walks up to the enemy, and from 10 s
// on the player's gun hits the enemy's head every 3 s, from afar at first, until it dies. Prints
// what the enemy does.
using System;
using Belderix.AI;
using Belderix.FPS;
using UnityEngine;

var behaviour = args.Length > 0 ? Enum.Parse<AI.Behaviour>(args[0]) : AI.Behaviour.CoverAttack;
var scene = new ExampleScene(behaviour, new Vector3(0, 1, 40));
var enemy = scene.enemy;
var player = scene.player.transform;
enemy.navemeshRandomRange = 4;
enemy.useGrenadeInCover = true;
Console.WriteLine($"Behaviour: {behaviour}");
for (var frame = 1; frame <= 1500; frame++)
{
    var toEnemy = enemy.transform.position - player.position;
    toEnemy.y = 0;
    if (toEnemy.magnitude > 10)
        player.position += toEnemy.normalized * (1.5f * Time.deltaTime);
    if (frame >= 500 && frame % 150 == 50)
        scene.head.ApplyDamage(10, player, false);
    EngineLoop.Frame();
    if (frame % 25 != 0)
        continue;
    var weapon = Inspector.Get<Weapon>(enemy, "currentWeapon");
    Console.WriteLine($"t={Time.time:F1}s state={enemy.currentState} position={enemy.transform.position} " +
                      $"weapon={weapon.type} rounds={weapon.bulletLeft} crouching={Inspector.Get<bool>(enemy, "isCrouch")} " +
                      $"health={Inspector.Get<float>(enemy, "health")}");
}
