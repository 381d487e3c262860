namespace Jalrobex.Interfaces
{
    /// <summary>
    /// The focuser as the control page drives it.
    /// </summary>
    public interface IFocuser
    {
        string Nickname { get; }
        int Position { get; }
        bool IsHomed { get; }
        bool IsHoming { get; }

        /// <summary>
        /// Whether temperature compensation runs; setting it starts or ends compensation.
        /// </summary>
        bool TempComp { get; set; }
        bool TempCompAvailable { get; }

        /// <summary>
        /// In °C.
        /// </summary>
        double Temperature { get; }
        bool RemoteInOutAttached { get; }
        int MaxStep { get; }
        bool CanHome { get; }

        /// <summary>
        /// Moves to the absolute position target.
        /// </summary>
        void Move(int target);
        void Halt();
        void Center();
        void Home();
        void Sync(int position);
    }
}
