/*
 * Fire-and-forget particles: Play puts a detached copy of this object at a world position, plays
 * its particle systems and switches it off after _lifetime seconds. Switched-off copies are reused,
 * so effects may overlap and outlive the object that played them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GalaxyMerge.Utils
{
    public class Effect : MonoBehaviour
    {
        [SerializeField] private float _lifetime = 2f;

        private readonly List<Effect> _copies = new List<Effect>();

        public void Play(Vector3 position)
        {
            _copies.RemoveAll(c => c == null);
            Effect copy = _copies.Find(c => !c.gameObject.activeSelf);
            if (copy == null)
            {
                copy = Instantiate(this);
                _copies.Add(copy);
            }

            copy.transform.position = position;
            copy.gameObject.SetActive(true);
            copy.StopAllCoroutines();
            foreach (ParticleSystem particles in copy.GetComponentsInChildren<ParticleSystem>(true))
            {
                particles.Play(true);
            }
            copy.StartCoroutine(copy.SwitchOffAfter(_lifetime));
        }

        private IEnumerator SwitchOffAfter(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            gameObject.SetActive(false);
        }
    }
}
