/*
 * Chooses the first screen at start: the first-run diagnostics until they have been completed,
 * then the dashboard with a valid license, else manual activation.
 */
using FortuneKit.Licensing;

namespace FortuneKit.Application.Startup;

public enum StartupRoute
{
    FirstRunDiagnostics,
    ManualActivation,
    Dashboard
}

public sealed class GetStartupRouteUseCase(ILicenseManager licenseManager, IAppStateStore appState)
{
    /// <summary>
    /// 未認証なら ManualActivation。体験利用を認めるシェルは、それを体験版の開始画面へ読み替える。
    /// </summary>
    public StartupRoute Execute()
    {
        if (!appState.FirstRunCompleted)
        {
            return StartupRoute.FirstRunDiagnostics;
        }

        return licenseManager.GetStatus().IsActivated ? StartupRoute.Dashboard : StartupRoute.ManualActivation;
    }
}
