/*
 * Declares one handler per bootstrapper engine event, each taking the sender and that event's
 * argument type, so every method can be attached as a delegate to the matching
 * BootstrapperApplication event. BurnEngine raises Detect, Plan and Apply callbacks on a new
 * thread of its own, so any handler that touches WPF objects has to go through their Dispatcher.
 * Startup is the exception: the host calls OnStartup on its main thread.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace DorreRel.Models
{
    /// <summary>
    /// Receiver of every bootstrapper engine event, attached by
    /// <see cref="BootstrapperApplicationModel.InitEventHandler"/>.
    /// </summary>
    public interface IBootStrapperEventHandler
    {
        /// <summary>
        /// Apply in BurnEngine raises ApplyBegin, ApplyPhaseCount, five CacheAcquireProgress calls,
        /// then ExecutePackageBegin, ExecuteProgress and ExecutePackageComplete for each package,
        /// and finally ApplyComplete.
        /// </summary>
        void ApplyBegin(object sender, ApplyBeginEventArgs args);
        /// <summary>
        /// The status is 0 when every package ran, or 0x80070642, the user-exit HRESULT, after a
        /// cancel.
        /// </summary>
        void ApplyComplete(object sender, ApplyCompleteEventArgs args);
        /// <summary>
        /// BurnEngine always reports two phases.
        /// </summary>
        void ApplyPhaseCount(object sender, ApplyPhaseCountArgs args);
        void CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs args);
        void CacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs args);
        /// <summary>
        /// BurnEngine reports 0, 25, 50, 75 and 100 percent here, with the same number as the
        /// overall percentage.
        /// </summary>
        void CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs args);
        void CacheBegin(object sender, CacheBeginEventArgs args);
        void CacheComplete(object sender, CacheCompleteEventArgs args);
        void CachePackageBegin(object sender, CachePackageBeginEventArgs args);
        void CachePackageComplete(object sender, CachePackageCompleteEventArgs args);
        void CacheVerifyBegin(object sender, CacheVerifyBeginEventArgs args);
        void CacheVerifyComplete(object sender, CacheVerifyCompleteEventArgs args);
        /// <summary>
        /// The installed flag is true only when WixBundleInstalled reads as the number 1. The
        /// package count is the length of the host's Packages list.
        /// </summary>
        void DetectBegin(object sender, DetectBeginEventArgs args);
        void DetectCompatiblePackage(object sender, DetectCompatiblePackageEventArgs args);
        void DetectComplete(object sender, DetectCompleteEventArgs args);
        void DetectForwardCompatibleBundle(object sender, DetectForwardCompatibleBundleEventArgs args);
        void DetectMsiFeature(object sender, DetectMsiFeatureEventArgs args);
        void DetectPackageBegin(object sender, DetectPackageBeginEventArgs args);
        void DetectPackageComplete(object sender, DetectPackageCompleteEventArgs args);
        void DetectPriorBundle(object sender, DetectPriorBundleEventArgs args);
        void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs args);
        void DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs args);
        void DetectTargetMsiPackage(object sender, DetectTargetMsiPackageEventArgs args);
        void DetectUpdate(object sender, DetectUpdateEventArgs args);
        void DetectUpdateBegin(object sender, DetectUpdateBeginEventArgs args);
        void DetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs args);
        void Elevate(object sender, ElevateEventArgs args);
        void Error(object sender, ErrorEventArgs args);
        void ExecuteBegin(object sender, ExecuteBeginEventArgs args);
        void ExecuteComplete(object sender, ExecuteCompleteEventArgs args);
        void ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs args);
        void ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs args);
        /// <summary>
        /// The args carry a Result that the handler may set. If Cancel comes back from this call,
        /// ExecuteProgress or ExecutePackageComplete, BurnEngine runs no further packages.
        /// </summary>
        void ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs args);
        void ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs args);
        void ExecutePatchTarget(object sender, ExecutePatchTargetEventArgs args);
        /// <summary>
        /// The overall percentage is (i + 1) * 100 / count with integer division, so three packages
        /// report 33, 66 and 100.
        /// </summary>
        void ExecuteProgress(object sender, ExecuteProgressEventArgs args);
        void LaunchApprovedExeBegin(object sender, LaunchApprovedExeBeginArgs args);
        void LaunchApprovedExeComplete(object sender, LaunchApprovedExeCompleteArgs args);
        /// <summary>
        /// The plan reports the same package count that detect did, and PlanComplete follows with
        /// status 0.
        /// </summary>
        void PlanBegin(object sender, PlanBeginEventArgs args);
        void PlanCompatiblePackage(object sender, PlanCompatiblePackageEventArgs args);
        void PlanComplete(object sender, PlanCompleteEventArgs args);
        void PlanMsiFeature(object sender, PlanMsiFeatureEventArgs args);
        void PlanPackageBegin(object sender, PlanPackageBeginEventArgs args);
        void PlanPackageComplete(object sender, PlanPackageCompleteEventArgs args);
        void PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs args);
        void PlanTargetMsiPackage(object sender, PlanTargetMsiPackageEventArgs args);
        void Progress(object sender, ProgressEventArgs args);
        void RegisterBegin(object sender, RegisterBeginEventArgs args);
        void RegisterComplete(object sender, RegisterCompleteEventArgs args);
        void ResolveSource(object sender, ResolveSourceEventArgs args);
        void RestartRequired(object sender, RestartRequiredEventArgs args);
        void Shutdown(object sender, ShutdownEventArgs args);
        /// <summary>
        /// The host raises this event before it blocks in WaitForQuit.
        /// </summary>
        void Startup(object sender, StartupEventArgs args);
        void SystemShutdown(object sender, SystemShutdownEventArgs args);
        void UnregisterBegin(object sender, UnregisterBeginEventArgs args);
        void UnregisterComplete(object sender, UnregisterCompleteEventArgs args);
    }
}
