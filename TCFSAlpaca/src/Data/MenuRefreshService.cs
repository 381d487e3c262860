/*
 * Relays change notices from any caller to whichever handlers are subscribed to OnChange.
 */
using System;

namespace TCF_S.Alpaca.Data
{
    public class MenuRefreshService
    {
        public event Action OnChange;

        public void Changed() => NotifyStateChanged();

        /// <summary>
        /// With no subscribers the null check makes this do nothing.
        /// </summary>
        private void NotifyStateChanged() => OnChange?.Invoke();
    }
}
