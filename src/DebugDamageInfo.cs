/*
 * Drives a developer overlay that shows ideal and current damage per second, total gold and ad
 * readiness. Planes register through AddPlane and RemovePlane, and each change recomputes
 * IdealDamage from their configured DPS. CurrentDamage is added to from outside, and Update shows
 * it and clears it once per second. Every entry point returns early while activated is false, and
 * Start sets that unless the global controller's dev flag is on.
 */
using GalaxyMerge.Behaviours;
using GalaxyMerge.Controllers;
using GalaxyMerge.Model;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using System.Collections.Generic;
using System.Numerics;
using UnityEngine;
using UnityEngine.Assertions;
using MngTotalGold = GalaxyMerge.Profile.ProfileNode<GalaxyMerge.Profile.TotalGoldData.TotalGoldDataContainer, GalaxyMerge.Profile.TotalGoldData>;

public class DebugDamageInfo : SingletonBehaviour<DebugDamageInfo>
{
    /// <summary>
    /// Serialized default; Start overrides it from the dev flag.
    /// </summary>
    [SerializeField]
    private bool activated = true;
    public List<AircraftBehaviour> ActivePlanes = new List<AircraftBehaviour>();

    public BigInteger IdealDamage = 0;
    /// <summary>
    /// Damage summed since the last one-second display; it is reset to zero each time it is shown.
    /// </summary>
    public BigInteger CurrentDamage = 0;

    [SerializeField]
    private TMPro.TMP_Text idealDPS;
    [SerializeField]
    private TMPro.TMP_Text currentDPS;
    [SerializeField]
    private TMPro.TMP_Text totalGold;

    [SerializeField]
    private TMPro.TMP_Text intReady;
    [SerializeField]
    private TMPro.TMP_Text rewReady;

    private float timer;

    private void Start()
    {
        if (!activated)
        {
            idealDPS.gameObject.SetActive(false);
            currentDPS.gameObject.SetActive(false);
            totalGold.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
        if (SingletonBehaviour<GlobalController>.Instance.UseDev)
            ActivateInfo();
        else
        {
            activated = false;
            gameObject.SetActive(false);
        }
    }
    
    public void ActivateInfo()
    {
        activated = true;
        idealDPS.gameObject.SetActive(true);
        currentDPS.gameObject.SetActive(true);
        totalGold.gameObject.SetActive(true);
        gameObject.SetActive(true);
    }

    private void Update()
    {
        if (!activated)
            return;
        timer += Time.deltaTime;
        idealDPS.text = "Ideal DPS: " + IdealDamage.ToPrettyString();

        var gold = MngTotalGold.Data.TotalGold;
        // A total of zero or less is shown as 10000; only the local copy changes, not the stored
        // value.
        if (gold.GetValue() <= 0)
            gold = new SerializedBigInteger(new BigInteger(10000));
        totalGold.text = "Total Gold: " + gold.GetValue().ToPrettyString();
        // The timer is reset to zero rather than reduced by one, so each window also absorbs the
        // overshoot of the frame that crossed one second.
        if (timer >= 1)
        {
            currentDPS.text = "Current DPS: " + CurrentDamage.ToPrettyString();
            timer = 0;
            CurrentDamage = 0;
        }

        rewReady.text = "rew ready " + Swift.Ads.Ad.IsAdReady(Swift.Ads.AdType.Rewarded).ToString();
        intReady.text = "int ready " + Swift.Ads.Ad.IsAdReady(Swift.Ads.AdType.Interstitial).ToString();
    }

    public void AddPlane(AircraftBehaviour plane)
    {
        if (!activated)
            return;

        // Duplicates are ignored, so a plane's DPS is never counted twice.
        if (ActivePlanes.Contains(plane))
            return;

        ActivePlanes.Add(plane);
        UpdatePlanes();
    }

    public void RemovePlane(AircraftBehaviour plane)
    {
        if (!activated)
            return;

        if (ActivePlanes.Count == 0)
        {
            return;
        }

        ActivePlanes.Remove(plane);
        UpdatePlanes();
    }

    public void UpdatePlanes()
    {
        if (!activated)
            return;
        // Rebuilt from scratch on every change rather than adjusted, so a removed plane leaves
        // nothing behind in the sum.
        IdealDamage = 0;
        foreach (var plane in ActivePlanes)
        {
            IdealDamage += (int)plane.Config.DPS.GetValue();
        }

    }
}
