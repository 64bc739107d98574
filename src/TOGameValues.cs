/*
 * Tuning values shared by the game through one prefab instance that ResourceCash provides: ball
 * colours, slot count and tolerance, survival gates, level lists, and a curve that turns survival
 * time into a multiplier.
 */
using UnityEngine;

public class TOGameValues : MonoBehaviour
{

    public int initialCoinCount;

    public int staticBoardMaxLife = 5;

    public Color[] ballColors;
    public int slotCount;
    public int NecessaryLevelForSurvival = 10;
    public int ShowAddOnceInGameOvers = 3;
    public int gameButtonPriority;
    public float slotTimeTolerance;
    public TOLevelListData defaultChallenges;
    public TOLevelListData survivalBaseChallenges;

    public static TOGameValues Shared
    {
        get
        {
            return ResourceCash.Cash.Trioo_Shared__values_prefab_TOGameValues;
        }
    }
    public SurvivalParameters survivalParameters;

    [System.Serializable]
    public class SurvivalParameters
    {
        public float hardModeTimeOffset = 60;
        /// <summary>
        /// log10((x + 60)/10)·0.9 + 0.29, e.g. x 0: 0.778·0.9 + 0.29 ≈ 0.99, x 40: 1.19. Hard mode
        /// adds hardModeTimeOffset first, so x 40 is treated as 100: ≈ 1.37.
        /// </summary>
        public float timeToMultiplier(float x, bool hardMode = false)
        {
            if (hardMode)
                x += hardModeTimeOffset;
            return log((x + 60) * 0.1f) * 0.9f + 0.29f;
        }
        static float log(float x)
        {
            return Mathf.Log10(x);
        }
    }
}
