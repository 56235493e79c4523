using System.ComponentModel;

namespace Ixtelin.Kel.Model.Games
{
    public enum BoostOrRestoreState
    {
        Restoring,
        RestoreFinished,
    }

    /// <summary>
    /// Tells the views that a boost or a restore started or ended.
    /// </summary>
    public class GameBoostAndRestoreNotifyMessage
    {
        public GameBoostAndRestoreNotifyMessage(BoostOrRestoreState state, bool isAppExiting)
        {
            State = state;
            IsAppExiting = isAppExiting;
        }

        public BoostOrRestoreState State { get; }

        public bool IsAppExiting { get; }
    }

    public class BoostProgressChangedEventArgs : ProgressChangedEventArgs
    {
        /// <summary>
        /// The user state is always null, so only the percentage is carried.
        /// </summary>
        public BoostProgressChangedEventArgs(int progressPercentage)
            : base(progressPercentage, null)
        {
        }
    }
}
