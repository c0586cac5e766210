/*
 * Controls a heavy zombie that plays out throws and chases the player like the charger. It also
 * enrages once: when a plain bullet leaves its health at or under fEnrageThreshold, it swaps to a
 * second child model and multiplies agent speed. Update handles the hold and flight of a throw, a
 * path refresh every shared interval, move animation, and a periodic step back near the player.
 * Trigger contacts either hit the player through the power-up checks or apply damage through the
 * base methods.
 */
using UnityEngine;

public class Enemy_ZombieHeavy : EnemyBehaviour
{
    float fLastFetchTarget = 0f;

    [SerializeField] Animator anim = null;
    /// <summary>
    /// Multiplier on agent speed when enraged; 1 leaves speed unchanged.
    /// </summary>
    [SerializeField] private float fEnrageSpeedBonus;
    /// <summary>
    /// Health at or below this enrages the zombie after a surviving plain bullet hit.
    /// </summary>
    [SerializeField] private float fEnrageThreshold;

    void Update()
    {
        if (bThrowInitialised)
        {
            // Added delay time to let player see enemy first before being thrown
            if (fEventTimer >= 0)
            {
                if (transformThrowTargetPos != null)
                {
                    // The hold copies the thrower's hand point each frame until fEventTimer drops
                    // below zero.
                    transform.parent.rotation = transformThrowTargetPos.rotation;
                    transform.parent.position = transformThrowTargetPos.position;
                }
                
                fEventTimer -= Time.deltaTime;
                return;
            }
            else
            {
                // One time record of where the throw will start to move to
                if (vect3ThrowDestPos == Vector3.zero)
                {
                    // Zero serves as the "unset" marker, so the landing spot is read from the
                    // player once, at the end of the hold.
                    vect3ThrowDestPos = playerTransform.position;
                }

                if (!bIsShadowActive)
                {
                    transform.parent.Find("Shadow").gameObject.SetActive(true);
                    bIsShadowActive = true;
                }

                transform.parent.LookAt(vect3ThrowDestPos);
                transform.parent.Translate(Vector3.forward * fSpeedOfThrow * Time.deltaTime);

                // When about to land
                if (Vector3.Distance(transform.position, vect3ThrowDestPos) < 3f)
                {
                    // Within 3 units the flight ends: the agent is re-enabled and the body snaps
                    // onto the spot.
                    bThrowInitialised = false;
                    agentThisAgent.enabled = true;
                    transform.parent.transform.position = vect3ThrowDestPos;
                    vect3ThrowDestPos = Vector3.zero;
                }
            }     
        }
        else
        {
            // Process player target fetch and movement
            if (!bIsSelectedForThrow && Time.time > fLastFetchTarget + fFetchTargetInterval)
            {
                // Both a known player and a placed agent are required; either missing just waits
                // for the next interval.
                if (playerMovement != null && agentThisAgent.isOnNavMesh)
                {
                    // Handle some rare occation when agent is still processing a position and fell off the map
                    if (agentThisAgent.isOnNavMesh)
                    {
                        agentThisAgent.SetDestination(playerTransform.position);
                    }
                    else if (GameOverseer.bIsDebugging)
                    {
                        Debug.Log("ERROR :: Enemy AI could not locate player object");
                    }
                }

                fLastFetchTarget = Time.time;
            }
        }

        // Speed over 1 unit per second plays the walk animation.
        if (Vector3.Distance(agentThisAgent.velocity, Vector3.zero) > 1)
        {
            anim.SetBool("bIsMoving", true);
        }
        else
        {
            anim.SetBool("bIsMoving", false);
        }

        // Back off to buffer distance
        if (Time.frameCount % 5 == 1 && Vector3.Distance(transform.parent.position, playerMovement.transform.parent.position) < 5f)
        {
            // Checked on one frame in five; a heavy within 5 units of the player is pushed 3 units
            // backward along its local z.
            transform.parent.Translate(0, 0, -3f);
        }
    }

    // Collision detection handler
    protected override void OnTriggerEnter(Collider other)
    {
        // A running shield effect makes contact harmless; otherwise a ready shield, then a revive,
        // is spent before the death screen.
        if (other.tag == "Player" && !PowerUp_Manager.instance.bShieldActivated)
        {
            if (PowerUp_Manager.instance.bShieldActive)
            {
                PowerUp_Manager.instance.UseShield();
                return;
            }
            else if (PowerUp_Manager.instance.bReviveActive)
            {
                PowerUp_Manager.instance.RevivePlayer();
                return;
            }
            else
            {
                string sZombieType = string.Empty;
                if (bThrowInitialised)
                {
                    sZombieType = "Zombie_Thrower";
                }
                else
                {
                    // This name is passed to the death screen when the heavy was walking rather
                    // than thrown.
                    sZombieType = "Zombie_Heavy";
                }

                UIManager.instance.TryActivatePlayerDeathReviveScreen(sZombieType);
            }                    
        }

        if (other.tag == "Bullet")
        {
            other.gameObject.SetActive(false);

            if (TakeDamage(other.GetComponent<Projectile>().fDamage))
            {
                SelfDestruct();
            }
            else
            {
                anim.SetTrigger("trigTookDamage");

                // Only plain bullets can enrage it, and only once: the enraged model already
                // showing means the speed bonus was given.
                if (fRemainingHealth <= fEnrageThreshold && !transform.GetChild(1).gameObject.activeSelf)
                {
                    // angry
                    transform.GetChild(0).gameObject.SetActive(false);
                    // Child index 0 is the normal model and 1 the enraged one; the order of
                    // children in the prefab must match.
                    transform.GetChild(1).gameObject.SetActive(true);
                    // Speed compounds once: base 3 with bonus 1.5 becomes 4.5.
                    agentThisAgent.speed *= fEnrageSpeedBonus;
                }
            }
        }
        else if (other.tag == "PiercingBullet")  // catch all for piercing enemies
        {
            // Piercing hits never enrage, only plain bullets do.
            if (TakeDamage(other.GetComponent<PiercingProjectile>().fDamage))
            {
                SelfDestruct();
            }
            else
            {
                anim.SetTrigger("trigTookDamage");
            }
        }
        else if (other.tag == "BulletSpecial" && other.GetComponent<GrenadeExplosion>())
        {
            if (TakeDamage(other.GetComponent<GrenadeExplosion>().fDamage))
            {
                // Explosion kills pay coins divided by 1.5.
                SelfDestructPartialPoints(fDivisionModifierOnExplosionDeath);
            }
            else
            {
                anim.SetTrigger("trigTookDamage");
            }
        }
    }
}
