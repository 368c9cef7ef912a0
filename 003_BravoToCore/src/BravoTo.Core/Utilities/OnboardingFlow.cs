namespace BravoTo.Core.Utilities;

/// <summary>İlk açılış (onboarding) adım durumu - pure, test edilebilir.
/// 0 Hoş Geldin → 1 Ne Yapar → 2 Gizlilik → 3 Hazırsın;
/// Finish() <see cref="IsComplete"/>'i true yapar. Bu sınıf yalnız
/// navigasyon durumunu tutar.</summary>
public sealed class OnboardingFlow
{
    public const int StepCount = 4;

    // Every onboarding title/body is a localization resource key.
    public static string[] StepTitleKeys { get; } = new[]
    { "Onb_WelcomeTitle", "Onb_HowTitle", "Onb_PrivacyTitle", "Onb_ReadyTitle" };
    /// <summary>
    /// Both key arrays must stay StepCount long, because Clamp bounds indices by StepCount alone.
    /// </summary>
    public static string[] StepBodyKeys { get; } = new[]
    { "Onb_WelcomeBody", "Onb_HowBody", "Onb_PrivacyBody", "Onb_ReadyBody" };

    private int _index;
    public int Index => _index;
    /// <summary>
    /// Index only reaches StepCount through Finish. Next stops at the last step, 3.
    /// </summary>
    public bool IsComplete => _index >= StepCount;
    public bool CanGoNext => _index >= 0 && _index < StepCount - 1;
    /// <summary>
    /// CanGoBack stays true after Finish, so Back from 4 returns to step 3.
    /// </summary>
    public bool CanGoBack => _index > 0;
    public bool CanFinish => _index == StepCount - 1;

    public bool Next()
    {
        if (!CanGoNext) { return false; }
        _index++;
        return true;
    }

    public bool Back()
    {
        if (!CanGoBack) { return false; }
        _index--;
        return true;
    }

    public void Finish() => _index = StepCount;

    public static string StepTitleKey(int index) => StepTitleKeys[Clamp(index)];
    public static string StepBodyKey(int index) => StepBodyKeys[Clamp(index)];

    /// <summary>
    /// Out-of-range indices map to the first or last step. Index 4 after Finish therefore still
    /// yields the last step's keys instead of throwing.
    /// </summary>
    private static int Clamp(int i) => i < 0 ? 0 : (i >= StepCount ? StepCount - 1 : i);
}
