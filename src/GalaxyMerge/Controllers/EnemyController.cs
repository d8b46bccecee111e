/*
 * Spawning takes a pooled enemy for the spawn's config id, places it and adds it to the active
 * list, then moves every enemy into the formation pattern sized for the new count. A kill unlinks
 * the enemy's slot, removes it from the list and moves the survivors again, so list order always
 * matches slot order. Queries scan either ray hits or the active list, and FixedUpdate steps each
 * active enemy.
 */
using System;
using System.Collections.Generic;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Utils;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.Controllers
{
    public class EnemyController : BehaviourController<EnemyBehaviour, EnemyConfig, EnemyController>
    {
        public event Action<EnemyBehaviour> OnEnemyKilled;
        public event Action<EnemyBehaviour> OnEnemySpawned;
        
        [SerializeField]
        private EnemySlotPattern[] _slotPatterns;
        public Effect GoldEarnEffect;
        public Material EnemyDamageMat;
        
        /// <summary>
        /// The order of this list decides which slot each enemy receives.
        /// </summary>
        private readonly List<EnemyBehaviour> _activeEnemies = new(25);
        private readonly List<EnemyBehaviour> _enemyBuffer = new(32);
        /// <summary>
        /// Every raycast reuses this buffer, so a shot allocates nothing; hits past 32 along one
        /// ray are not seen.
        /// </summary>
        private readonly RaycastHit2D[] _raycastBuffer = new RaycastHit2D[32];
        public List<EnemyBehaviour> ActiveEnemies => _activeEnemies;

        public override void Prepare()
        {
            base.Prepare();
            foreach (var enemy in _activeEnemies)
            {
                enemy.ReturnToPool();
            }
            _activeEnemies.Clear();
        }

        public override List<EnemyConfig> GetConfigs()
        {
            return EnemyConfigManager.Instance.Items;
        }

        public void SpawnEnemy(EnemySpawn spawn)
        {
            var enemyBehaviour = PickFromPool(EnemyConfigManager.Instance.GetById(spawn.Id));
            enemyBehaviour.IsMoving = true;

            if (WaveController.Instance.CurrentWave != null && WaveController.Instance.CurrentWave.IsBoss)
            {
                enemyBehaviour.CachedTransform.position = new Vector3(0, -12, 0);
            }
            else
            {
                // Random.Range with ints excludes the upper bound, so a non-boss enemy's x is a
                // whole number from -10 to 9, at height 12.
                enemyBehaviour.CachedTransform.position = new Vector3(UnityEngine.Random.Range(-10, 10), 12, 0);
            }
            enemyBehaviour.Hp = spawn.Hp;
            // Both values come from the spawn's hp, so a new enemy starts at full health.
            enemyBehaviour.CurrentHp = enemyBehaviour.Hp;
            enemyBehaviour.Body.velocity = Vector2.down * 20;
            _activeEnemies.Add(enemyBehaviour);
            // Must run after Add, since the count picks the pattern.
            AssignEnemySlots();
            // The count is read after Add, so the first enemy in an empty wave gets order 2.
            enemyBehaviour.SetOrder(_activeEnemies.Count + 1);
            OnEnemySpawned?.Invoke(enemyBehaviour);
        }

        public EnemyBehaviour RaycastClosestEnemy(Vector2 origin, Vector2 dir, out RaycastHit2D hit)
        {
            float minDistance = float.MaxValue;
            // The ray stops at distance 50 and only hits colliders in layer mask 256.
            int hitCount = Physics2D.RaycastNonAlloc(origin, dir, _raycastBuffer, 50, 256);
            EnemyBehaviour result = null;
            hit = _raycastBuffer[0];
            _enemyBuffer.Clear();
            for (int i = 0; i < hitCount; i++)
            {
                var rayHit = _raycastBuffer[i];
                
                // Fills the buffer with the collider's EnemyBehaviour components; a hit without
                // one leaves it empty and is skipped.
                rayHit.collider.GetComponents(_enemyBuffer);
                if (_enemyBuffer.Count > 0 && minDistance > rayHit.distance)
                {
                    minDistance = rayHit.distance;
                    hit = rayHit;
                    result = _enemyBuffer[0];
                }
            }
            
            
            return result;
        }

        public List<EnemyBehaviour> GetEnemiesInRadius(Vector3 startPos, float radius)
        {
            // Each call returns a new list, so callers may keep or change it.
            var result = new List<EnemyBehaviour>();
            foreach (var enemyBehaviour in _activeEnemies)
            {
                // Enemies still appearing are left out; the radius is inclusive, so an enemy
                // exactly radius away counts.
                if (enemyBehaviour.IsAppearing || !(Vector3.Distance(startPos, enemyBehaviour.Body.position) <= radius))
                    continue;
                result.Add(enemyBehaviour);
            }

            return result;
        }
        
        public void AssignEnemySlots()
        {
            if(_activeEnemies.Count == 0)
                return;
        
            // The pattern index is the count minus one: with three enemies, pattern 2 is used and
            // enemies 0, 1 and 2 take its slots 0, 1 and 2.
            var patternIndex = _activeEnemies.Count - 1;
            if (patternIndex >= _slotPatterns.Length)
            {
                Debug.LogError("Too much enemies! Not enough patterns");
            }
            var slotPattern = _slotPatterns[patternIndex];

            for (var i = 0; i < _activeEnemies.Count; i++)
            {
                var enemy = _activeEnemies[i];
                enemy.Slot = slotPattern.Slots[i];
                // The link goes both ways, enemy to slot and slot to enemy.
                enemy.Slot.Enemy = enemy;
            }
        }

        public void OnKillEnemy(EnemyBehaviour enemyBehaviour)
        {
            // Both links are cleared first, so the slot is free before the remaining enemies are
            // reassigned.
            enemyBehaviour.Slot.Enemy = null;
            enemyBehaviour.Slot = null;
            _activeEnemies.Remove(enemyBehaviour);
            OnEnemyKilled?.Invoke(enemyBehaviour);
            // Reassigning after removal packs the survivors into the pattern for the smaller
            // count.
            AssignEnemySlots();
        }
        private void FixedUpdate()
        {
            foreach (var enemy in _activeEnemies)
            {
                // Each active enemy is processed once per physics step, in list order.
                enemy.Process();
            }
        }
    }
}
