/*
 * Spawns hand-built particles for field events at cell positions, and shakes chosen objects. Each
 * Emmit method converts an ItemCoords cell to a local position at 80 units per cell. It fills
 * ParticleSystem.Particle structs from the start settings of inspector-assigned systems, then
 * emits them, so each array must hold as many systems as its method indexes. ShowEchinusEffect
 * also starts a shake: it hangs ObjectsToShake under ShakePoint, Update jitters ShakePoint for one
 * second, then ReleaseTransforms puts the objects back and the gathered callbacks run. That shake
 * state is shared between ShowEchinusEffect and Update through _isShake, _timer and _callback.
 */
using UnityEngine;
using System;

public class FieldParticlesController : MonoBehaviour
{
    /// <summary>
    /// Bubbles and Explode are used by both ShowEchinusEffect and EmmitBuubles; emitters read these
    /// systems' start settings for size, color and lifetime.
    /// </summary>
    public ParticleSystem Bubbles, Explode;

    public Transform MainFieldParent;

    /// <summary>
    /// Each array is indexed directly by its emitter: Jar1 and Jar2 need three systems, Aquarium1
    /// and Spread need four, and Conch needs six for level 3.
    /// </summary>
    public ParticleSystem[] Jar1, Jar2, Aquarium1, Aquarium2, Conch, Spread;
    public ParticleSystem LineEffect, LineExpolde;
    public ParticleSystem RootsExplode;

    /// <summary>
    /// ShakePoint is the temporary parent of the shaken objects during a shake, so moving it moves
    /// them all.
    /// </summary>
    public Transform ShakePoint;
    public Transform[] ObjectsToShake;

    /// <summary>
    /// _parents and _defaultPos line up index for index with ObjectsToShake and are filled by
    /// PrepareTransforms; ObjectsToShake must keep its length until ReleaseTransforms reads them
    /// back.
    /// </summary>
    private Transform[] _parents;
    private Vector3[] _defaultPos;
    /// <summary>
    /// ShakePoint's rest local position; Update offsets the jitter from it each frame.
    /// </summary>
    private Vector3 _defaultLocalPosition;

    /// <summary>
    /// Set by ShowEchinusEffect and cleared only by Update when the timer runs out.
    /// </summary>
    private bool _isShake;
    private float _timer;
    /// <summary>
    /// Reset to null only when a new shake starts, so a finished shake's delegates are not run
    /// again.
    /// </summary>
    private System.Action _callback;
    private const float SHAKE_TIME = 1f;

    void Start()
    {

    }

    private void PrepareTransforms()
    {
        // Each object's parent and local position are saved before reparenting. Assigning parent
        // keeps the world position, so objects don't jump when they move under ShakePoint.
        _parents = new Transform[ObjectsToShake.Length];
        _defaultPos = new Vector3[ObjectsToShake.Length];
        for (int i = 0; i < ObjectsToShake.Length; i++)
        {
            _parents[i] = ObjectsToShake[i].parent;
            _defaultPos[i] = ObjectsToShake[i].transform.localPosition;
            ObjectsToShake[i].parent = ShakePoint;
        }

        _defaultLocalPosition = ShakePoint.localPosition;
    }

    private void ReleaseTransforms()
    {
        for (int i = 0; i < ObjectsToShake.Length; i++)
        {
            // The parent is restored first because localPosition is relative to the current
            // parent, and the saved value was taken under that parent.
            ObjectsToShake[i].parent = _parents[i];
            ObjectsToShake[i].localPosition = _defaultPos[i];
        }
    }

    public void ShowEffect()
    {

    }

    void Update()
    {
        if (_isShake)
        {
            // Int Range gives offsets from -50 to 49 on each axis. MoveTowards starts from the
            // rest position every frame, so the point sits at most Time.deltaTime × 500 away,
            // about 8.3 units at 60 frames per second, and the offset never accumulates.
            Vector3 targetPos = _defaultLocalPosition + new Vector3(UnityEngine.Random.Range(-50, 50), UnityEngine.Random.Range(-50, 50), UnityEngine.Random.Range(-50, 50));
            ShakePoint.transform.localPosition = Vector3.MoveTowards(_defaultLocalPosition, targetPos, Time.deltaTime * 500);

            // The timer counts seconds. The shake stops on the first frame after at least
            // SHAKE_TIME (1 s) has passed, and the objects return to their parents before the
            // callbacks run.
            if (_timer < SHAKE_TIME)
            {
                _timer += Time.deltaTime;
            }
            else
            {
                _isShake = false;
                _timer = 0f;
                ReleaseTransforms();
                _callback();
            }
        }
    }

    public void ShowEchinusEffect(ItemCoords coords, Action callback)
    {
        // A call while a shake runs joins it: the parents are saved once, and its callback runs
        // with the earlier ones when the shake ends.
        if (!_isShake)
        {
            PrepareTransforms();
            _callback = null;
        }
        _isShake = true;
        Vector3 currentPos = GetPostitionByItemCoords(coords);
        // Both bursts are emitted 50 units lower on z than the cell's position.
        currentPos -= new Vector3(0, 0, 50);

        // Two large flashes of size 500 to 700 with random rotation, tinted white and living for
        // Explode's start lifetime.
        for (int i = 0; i < 2; i++)
        {
            ParticleSystem.Particle particle = new ParticleSystem.Particle
            {
                position = currentPos,
                size = UnityEngine.Random.Range(500f, 700f),
                color = Color.white,
                rotation = UnityEngine.Random.Range(0f, 359f),
                startLifetime = Explode.startLifetime,
                remainingLifetime = Explode.startLifetime
            };

            Explode.Emit(particle);
        }

        // Fifty bubbles are scattered within ±20 units. The unnormalized direction has length 0 to
        // about 1.41, times an int speed of 300 to 499, so speeds run from 0 up to about 706.
        for (int i = 0; i < 50; i++)
        {
            float x = UnityEngine.Random.Range(-20, 20);
            float y = UnityEngine.Random.Range(-20, 20);
            Vector3 posOffset = new Vector3(x, y, 0);

            ParticleSystem.Particle particle = new ParticleSystem.Particle
            {
                position = currentPos + posOffset,
                size = UnityEngine.Random.Range(30f, 40f),
                startLifetime = Bubbles.startLifetime,
                color = Bubbles.startColor,
                rotation = Bubbles.startRotation,
                remainingLifetime = Bubbles.startLifetime,
                velocity = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0) * UnityEngine.Random.Range(300, 500)
            };

            Bubbles.Emit(particle);
        }

        _callback += callback;
    }

    public void EmmitBuubles(ItemCoords coords, Color color)
    {
        // Unlike ShowEchinusEffect, this emits at the cell's own z and starts no shake. It colors
        // the flash with the caller's color and scales bubble velocity by Bubbles' start speed,
        // giving 0 to about 1.41 times that speed.
        Vector3 currentPos = GetPostitionByItemCoords(coords);


        ParticleSystem.Particle explodeParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Explode.startSize,
            color = color,
            rotation = UnityEngine.Random.Range(0f, 369f),
            startLifetime = Explode.startLifetime,
            remainingLifetime = Explode.startLifetime
        };

        Explode.Emit(explodeParticle);

        for (int i = 0; i < 10; i++)
        {
            float x = UnityEngine.Random.Range(-20, 20);
            float y = UnityEngine.Random.Range(-20, 20);
            Vector3 posOffset = new Vector3(x, y, 0);

            ParticleSystem.Particle particle = new ParticleSystem.Particle
            {
                position = currentPos + posOffset,
                size = UnityEngine.Random.Range(30f, 40f),
                startLifetime = Bubbles.startLifetime,
                color = Bubbles.startColor,
                rotation = Bubbles.startRotation,
                remainingLifetime = Bubbles.startLifetime,
                velocity = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0) * Bubbles.startSpeed
            };

            Bubbles.Emit(particle);

        }
    }

    private Vector3 GetPostitionByItemCoords(ItemCoords coords)
    {
        float x = coords.I * 80;
        float y = -coords.J * 80;
        return new Vector3(x, y, 0);
    }

    //фитолиния 1 подложки
    public void EmmmitBackLayer1(ItemCoords coords)
    {
        // Jar1 needs at least three systems. Index 0 rises at 90 to 120, index 1 heads down-right
        // at 60 × √2 ≈ 84.9, and index 2 drifts left at 80, all from the cell's position.
        Vector3 currentPos = GetPostitionByItemCoords(coords);

        ParticleSystem.Particle clusterParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Jar1[0].startSize,
            color = Jar1[0].startColor,
            startLifetime = Jar1[0].startLifetime,
            remainingLifetime = Jar1[0].startLifetime,
            velocity = Vector3.up * UnityEngine.Random.Range(90f, 120f)
        };

        ParticleSystem.Particle smallParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Jar1[1].startSize,
            color = Jar1[1].startColor,
            startLifetime = Jar1[1].startLifetime,
            remainingLifetime = Jar1[1].startLifetime,
            velocity = new Vector3(1, -1, 0) * 60
        };

        ParticleSystem.Particle miniParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Jar1[2].startSize,
            color = Jar1[2].startColor,
            startLifetime = Jar1[2].startLifetime,
            remainingLifetime = Jar1[2].startLifetime,
            velocity = Vector3.left * 80
        };

        Jar1[0].Emit(clusterParticle);
        Jar1[1].Emit(smallParticle);
        Jar1[2].Emit(miniParticle);
    }

    //фитолиния 2 подложки
    public void EmmitBackLayer2(ItemCoords coords)
    {
        // Same three-way burst as EmmmitBackLayer1, drawn from Jar2, which also needs three
        // systems.
        Vector3 currentPos = GetPostitionByItemCoords(coords);

        ParticleSystem.Particle clusterParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Jar2[0].startSize,
            color = Jar2[0].startColor,
            startLifetime = Jar2[0].startLifetime,
            remainingLifetime = Jar2[0].startLifetime,
            velocity = Vector3.up * UnityEngine.Random.Range(90f, 120f)
        };

        ParticleSystem.Particle smallParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Jar2[1].startSize,
            color = Jar2[1].startColor,
            startLifetime = Jar2[1].startLifetime,
            remainingLifetime = Jar2[1].startLifetime,
            velocity = new Vector3(1, -1, 0) * 60
        };

        ParticleSystem.Particle miniParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Jar2[2].startSize,
            color = Jar2[2].startColor,
            startLifetime = Jar2[2].startLifetime,
            remainingLifetime = Jar2[2].startLifetime,
            velocity = Vector3.left * 80
        };

        Jar2[0].Emit(clusterParticle);
        Jar2[1].Emit(smallParticle);
        Jar2[2].Emit(miniParticle);
    }

    //верхний лок аквариумных
    public void EmmitUpperLock(ItemCoords coords)
    {
        // Aquarium1 needs four systems. (up + left) / 2 has length about 0.707, so the speeds come
        // out near 64 to 85, 49.5, 42.4 and 42.4.
        Vector3 currentPos = GetPostitionByItemCoords(coords);

        ParticleSystem.Particle upLeftParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Aquarium1[0].startSize,
            color = Aquarium1[0].startColor,
            startLifetime = Aquarium1[0].startLifetime,
            remainingLifetime = Aquarium1[0].startLifetime,
            velocity = (Vector3.up + Vector3.left) / 2 * UnityEngine.Random.Range(90f, 120f)
        };

        ParticleSystem.Particle upRightParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Aquarium1[1].startSize,
            color = Aquarium1[1].startColor,
            startLifetime = Aquarium1[1].startLifetime,
            remainingLifetime = Aquarium1[1].startLifetime,
            velocity = (Vector3.up + Vector3.right) / 2 * 70
        };

        ParticleSystem.Particle downRightParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Aquarium1[2].startSize,
            color = Aquarium1[2].startColor,
            startLifetime = Aquarium1[2].startLifetime,
            remainingLifetime = Aquarium1[2].startLifetime,
            velocity = (Vector3.down + Vector3.right) / 2 * 60
        };

        ParticleSystem.Particle downLeftParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Aquarium1[3].startSize,
            color = Aquarium1[3].startColor,
            startLifetime = Aquarium1[3].startLifetime,
            remainingLifetime = Aquarium1[3].startLifetime,
            velocity = (Vector3.down + Vector3.left) / 2 * 60
        };

        // Indices run clockwise from up-left: 0 up-left, 1 up-right, 2 down-right, 3 down-left.
        Aquarium1[0].Emit(upLeftParticle);
        Aquarium1[1].Emit(upRightParticle);
        Aquarium1[2].Emit(downRightParticle);
        Aquarium1[3].Emit(downLeftParticle);
    }

    public void EmmitSpread(ItemCoords coords)
    {
        // Same four-way layout and speeds as EmmitUpperLock, so Spread also needs four systems.
        Vector3 currentPos = GetPostitionByItemCoords(coords);
        ParticleSystem.Particle upLeftParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Spread[0].startSize,
            color = Spread[0].startColor,
            startLifetime = Spread[0].startLifetime,
            remainingLifetime = Spread[0].startLifetime,
            velocity = (Vector3.up + Vector3.left) / 2 * UnityEngine.Random.Range(90f, 120f)
        };

        ParticleSystem.Particle upRightParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Spread[1].startSize,
            color = Spread[1].startColor,
            startLifetime = Spread[1].startLifetime,
            remainingLifetime = Spread[1].startLifetime,
            velocity = (Vector3.up + Vector3.right) / 2 * 70
        };

        ParticleSystem.Particle downRightParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Spread[2].startSize,
            color = Spread[2].startColor,
            startLifetime = Spread[2].startLifetime,
            remainingLifetime = Spread[2].startLifetime,
            velocity = (Vector3.down + Vector3.right) / 2 * 60
        };

        ParticleSystem.Particle downLeftParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Spread[3].startSize,
            color = Spread[3].startColor,
            startLifetime = Spread[3].startLifetime,
            remainingLifetime = Spread[3].startLifetime,
            velocity = (Vector3.down + Vector3.left) / 2 * 60
        };

        Spread[0].Emit(upLeftParticle);
        Spread[1].Emit(upRightParticle);
        Spread[2].Emit(downRightParticle);
        Spread[3].Emit(downLeftParticle);
    }

    public void EmmitLigtning(ItemCoords coords, LightType type, int[] countToSides)
    {
        Vector3 currentPos = GetPostitionByItemCoords(coords);

        // countToSides holds a tile count per side, as paired below: index 0 left, 1 down, 2
        // right, 3 up. Cross reads all four, and Horizontal and Vertical read two each.
        switch (type)
        {
            case LightType.Horizontal:
                EmmitLineEffect(PrepareLineParticle(0, currentPos, Vector3.right, countToSides[2]));
                EmmitLineEffect(PrepareLineParticle(180, currentPos, Vector3.left, countToSides[0]));
                break;
            case LightType.Vertical:
                EmmitLineEffect(PrepareLineParticle(90, currentPos, Vector3.down, countToSides[1]));
                EmmitLineEffect(PrepareLineParticle(270, currentPos, Vector3.up, countToSides[3]));
                break;
            case LightType.Cross:
                EmmitLineEffect(PrepareLineParticle(0, currentPos, Vector3.right, countToSides[2]));
                EmmitLineEffect(PrepareLineParticle(180, currentPos, Vector3.left, countToSides[0]));
                EmmitLineEffect(PrepareLineParticle(90, currentPos, Vector3.down, countToSides[1]));
                EmmitLineEffect(PrepareLineParticle(270, currentPos, Vector3.up, countToSides[3]));
                break;
        }

        // The central flash is emitted for every type, including values that match no case and
        // draw no lines.
        ParticleSystem.Particle particle = new ParticleSystem.Particle
        {
            position = currentPos,
            rotation = 0,
            size = LineExpolde.startSize,
            color = LineExpolde.startColor,
            startLifetime = LineExpolde.startLifetime,
            remainingLifetime = LineExpolde.startLifetime
        };

        LineExpolde.Emit(particle);
    }

    public void EmmitRootsExplode(ItemCoords coords)
    {
        // Two particles rise diagonally, up-right and up-left, each at 70 × 0.707 ≈ 49.5.
        Vector3 currentPos = GetPostitionByItemCoords(coords);
        ParticleSystem.Particle firstPart = new ParticleSystem.Particle()
        {
            position = currentPos,
            rotation = 0,
            size = RootsExplode.startSize,
            color = RootsExplode.startColor,
            startLifetime = RootsExplode.startLifetime,
            remainingLifetime = RootsExplode.startLifetime,
            velocity = (Vector3.up + Vector3.right) / 2 * 70
        };

        ParticleSystem.Particle secondPart = new ParticleSystem.Particle()
        {
            position = currentPos,
            rotation = 0,
            size = RootsExplode.startSize,
            color = RootsExplode.startColor,
            startLifetime = RootsExplode.startLifetime,
            remainingLifetime = RootsExplode.startLifetime,
            velocity = (Vector3.up + Vector3.left) / 2 * 70
        };

        // Both go into the single RootsExplode system, unlike the four-system bursts.
        RootsExplode.Emit(firstPart);
        RootsExplode.Emit(secondPart);
    }

    private void EmmitLineEffect(ParticleSystem.Particle particle)
    {
        for (int i = 0; i < 1; i++)
        {
            LineEffect.Emit(particle);
        }
    }

    private ParticleSystem.Particle PrepareLineParticle(int rotation, Vector3 pos, Vector3 vel, int tilesToCover = 8)
    {
        // Lifetime is 0.075 s per tile: 4 tiles gives 0.3 s and the default 8 gives 0.6 s. The
        // particle travels LineEffect's start speed × that time, so it covers one 80-unit cell per
        // tile when that speed is about 80 / 0.075 ≈ 1067.
        ParticleSystem.Particle particle = new ParticleSystem.Particle()
        {
            position = pos,
            rotation = rotation,
            size = LineEffect.startSize,
            color = LineEffect.startColor,
            startLifetime = 0.075f * tilesToCover,
            remainingLifetime = 0.075f * tilesToCover,
            velocity = vel * LineEffect.startSpeed
        };
        return particle;
    }

    public void EmmitUpperBlock(ItemCoords coords, int level = 1)
    {
        // All four particles are built for every level, but only the chosen level emits any; the
        // speeds match EmmitUpperLock.
        Vector3 currentPos = GetPostitionByItemCoords(coords);

        ParticleSystem.Particle upLeftParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Conch[0].startSize,
            color = Conch[0].startColor,
            startLifetime = Conch[0].startLifetime,
            remainingLifetime = Conch[0].startLifetime,
            velocity = (Vector3.up + Vector3.left) / 2 * UnityEngine.Random.Range(90f, 120f)
        };

        ParticleSystem.Particle upRightParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Conch[1].startSize,
            color = Conch[1].startColor,
            startLifetime = Conch[1].startLifetime,
            remainingLifetime = Conch[1].startLifetime,
            velocity = (Vector3.up + Vector3.right) / 2 * 70
        };

        ParticleSystem.Particle downRightParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Conch[2].startSize,
            color = Conch[2].startColor,
            startLifetime = Conch[2].startLifetime,
            remainingLifetime = Conch[2].startLifetime,
            velocity = (Vector3.down + Vector3.right) / 2 * 60
        };

        ParticleSystem.Particle downLeftParticle = new ParticleSystem.Particle
        {
            position = currentPos,
            size = Conch[3].startSize,
            color = Conch[3].startColor,
            startLifetime = Conch[3].startLifetime,
            remainingLifetime = Conch[3].startLifetime,
            velocity = (Vector3.down + Vector3.left) / 2 * 60
        };

        // Level 1 uses Conch[0..3], one system per direction. Level 2 pushes each particle 15
        // units outward diagonally and sends all four into Conch[4]. Level 3 emits only the
        // down-right one into Conch[5], and any other level emits nothing.
        if (level == 1)
        {
            Conch[0].Emit(upLeftParticle);
            Conch[1].Emit(upRightParticle);
            Conch[2].Emit(downRightParticle);
            Conch[3].Emit(downLeftParticle);
        }
        else if (level == 2)
        {
            // The two-argument Vector3 constructor leaves z at 0, so only x and y shift.
            upLeftParticle.position += new Vector3(-15, 15);
            upRightParticle.position += new Vector3(15, 15);
            downRightParticle.position += new Vector3(15, -15);
            downLeftParticle.position += new Vector3(-15, -15);
            Conch[4].Emit(upLeftParticle);
            Conch[4].Emit(upRightParticle);
            Conch[4].Emit(downRightParticle);
            Conch[4].Emit(downLeftParticle);
        }
        else if (level == 3)
        {
            Conch[5].Emit(downRightParticle);
        }

    }

}
