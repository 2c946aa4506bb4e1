/*
 * Builds a test scene for the enemy AI in code: the tagged player, three cover points on their own
 * layer, and an Enemy body with child bones, a head whose damage is doubled, and five weapons. The
 * enemy's private serialized fields are written through Inspector.Set. The helpers Child, Cover
 * and AddWeapon make parented objects, cover points and weapons, and each weapon gets its own pool
 * of inactive bullets. The constructor clears the engine loop first, so frames run afterwards see
 * only these objects.
 */
using System.Collections.Generic;
using Belderix.AI;
using Belderix.FPS;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// The example's scene, set up as a Unity user would set it in the editor: the player, three cover
/// points (the first taken, the second beyond an MP5's reach) and one armed enemy at the origin.
/// </summary>
public class ExampleScene
{
    /// <summary>
    /// The layers feed bit masks: the enemy's coverLayerMask is 1 &lt;&lt; 9 = 512, and each
    /// weapon's hitLayers is (1 &lt;&lt; 8) | 1 = 257, which is the player's layer plus layer 0.
    /// </summary>
    public const int PlayerLayer = 8, CoverLayer = 9, EnemyLayer = 10;
    public readonly GameObject player;
    public readonly CoverPoint[] covers;
    public readonly Enemy enemy;
    public readonly Animator animator;
    public readonly NavMeshAgent agent;
    public readonly DamageManager head;
    public readonly Transform chest, spine;
    public readonly Weapon knife, grenade, pistol, shotgun, mp5;

    public ExampleScene(AI.Behaviour behaviour, Vector3 playerPosition, WeaponType startWeapon = WeaponType.MP5)
    {
        // Clearing drops objects, routines and clock time left from an earlier scene, so only the
        // objects made below get updated.
        EngineLoop.Clear();
        // Enemy.StartAI finds the player by this tag.
        player = new GameObject("Player") { tag = "Player", layer = PlayerLayer };
        player.transform.position = playerPosition;
        player.AddComponent<CapsuleCollider>().radius = 0.4f;
        // Only the first cover starts with inCover set, the same mark Enemy.TakeCover sets on a
        // point it claims.
        covers = new[] { Cover(2, 3, true), Cover(-14, 10, false), Cover(6, 9, false) };

        var body = new GameObject("Enemy") { layer = EnemyLayer };
        body.transform.position = new Vector3(0, 1, 0);
        animator = body.AddComponent<Animator>();
        body.AddComponent<CapsuleCollider>().radius = 0.3f;
        enemy = body.AddComponent<Enemy>();
        // The agent is fetched rather than added, so it must come with Enemy; if it did not,
        // GetComponent would give null and the next line would throw.
        agent = body.GetComponent<NavMeshAgent>();
        agent.baseOffset = 1;
        enemy.currentBehavior = behaviour;
        // Child offsets are local, so with the body at (0, 1, 0) the aim point starts at (0, 1.5,
        // 0).
        enemy.aimPoint = Child(body, "AimPoint", 0, 0.5f, 0).transform;
        var headObject = Child(body, "Head", 0, 0.8f, 0);
        headObject.layer = EnemyLayer;
        headObject.AddComponent<SphereCollider>().radius = 0.2f;
        head = headObject.AddComponent<DamageManager>();
        // This is a private field set by name; a misspelt name throws MissingFieldException.
        Inspector.Set(head, "damageMultiplier", 2f);
        spine = Child(body, "Spine", 0, 0.2f, 0).transform;
        // Chest is parented to spine, so its height is 1 + 0.2 + 0.3 = 1.5 while nothing is
        // rotated.
        chest = Child(spine.gameObject, "Chest", 0, 0.3f, 0).transform;
        Inspector.Set(enemy, "headBone", headObject.transform);
        Inspector.Set(enemy, "chestBone", chest);
        Inspector.Set(enemy, "spineBone", spine);

        // The arguments are range, rounds, animation index and bullet count; the knife has no
        // rounds and no bullets, and index 1 is the value Weapon treats as the knife.
        knife = AddWeapon(body, WeaponType.Knife, 2, 0, 1, 0);
        grenade = AddWeapon(body, WeaponType.Grenade, 15, 1, 5, 1);
        pistol = AddWeapon(body, WeaponType.Pistol, 15, 12, 2, 4);
        shotgun = AddWeapon(body, WeaponType.Shotgun, 10, 6, 3, 4);
        mp5 = AddWeapon(body, WeaponType.MP5, 20, 20, 4, 4);
        Inspector.Set(enemy, "knifeWeapon", knife);
        Inspector.Set(enemy, "GrenadeWeapon", grenade);
        // The order follows WeaponType from Pistol on, the order StartGun maps to heavyWeapons;
        // AK47 and M4 have no entry.
        Inspector.Set(enemy, "heavyWeapons", new List<Weapon> { pistol, shotgun, mp5 });
        Inspector.Set(enemy, "startWeapon", startWeapon);
        Inspector.Set(enemy, "coverLayerMask", (LayerMask)(1 << CoverLayer));
    }

    /// <summary>
    /// A weapon held in front of its parent (or at the origin), hitting the player and the default
    /// layer, with a pool of inactive bullets of its own.
    /// </summary>
    public static Weapon AddWeapon(GameObject parent, WeaponType type, float range, int rounds, int animationIndex, int bulletCount)
    {
        // With a null parent the weapon stays at world position (0.2, 0.4, 0.5).
        var weapon = Child(parent, type.ToString(), 0.2f, 0.4f, 0.5f).AddComponent<Weapon>();
        weapon.type = type;
        weapon.range = range;
        weapon.bulletLeft = rounds;
        weapon.animtionIndex = animationIndex;
        weapon.isShotgun = type == WeaponType.Shotgun;
        weapon.hitLayers = (1 << PlayerLayer) | 1;
        var bullets = new List<BulletHandler>();
        for (var i = 0; i < bulletCount; i++)
        {
            var bullet = new GameObject(type + " bullet");
            // Bullets start inactive because Weapon.Fire launches the first inactive one; with
            // bulletCount 0, shots still spend rounds but launch nothing.
            bullet.SetActive(false);
            bullet.AddComponent<Rigidbody>();
            var handler = bullet.AddComponent<BulletHandler>();
            handler.speed = 20;
            Inspector.Set(handler, "maxSpeed", 60f);
            Inspector.Set(handler, "speedMult", 1.05f);
            Inspector.Set(handler, "life", 2f);
            bullets.Add(handler);
        }

        Inspector.Set(weapon, "bullets", bullets);
        return weapon;
    }

    private static CoverPoint Cover(float x, float z, bool taken)
    {
        var cover = new GameObject("Cover") { layer = CoverLayer };
        cover.transform.position = new Vector3(x, 0, z);
        // The collider on CoverLayer is what the enemy's coverLayerMask selects.
        cover.AddComponent<SphereCollider>();
        var point = cover.AddComponent<CoverPoint>();
        point.inCover = taken;
        return point;
    }

    private static GameObject Child(GameObject parent, string name, float x, float y, float z)
    {
        var child = new GameObject(name);
        // A null parent leaves the child at the root, where localPosition is also its world
        // position.
        child.transform.parent = parent?.transform;
        child.transform.localPosition = new Vector3(x, y, z);
        return child;
    }
}
