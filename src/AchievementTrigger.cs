/*
 * Unlocks the achievement chosen in the inspector through the singleton achievements manager when
 * invoked.
 */
using UnityEngine;

public class AchievementTrigger : MonoBehaviour
{
    public AchievementsManager.AchievementEnum achievement;
    public void UnlockAchievement()
    {
        AchievementsManager.Instance.UnlockAchievement(achievement);
    }
}
