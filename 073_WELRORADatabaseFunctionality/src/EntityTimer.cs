using System;
using System.Diagnostics;
using WELRORA.UtilsManaged;

namespace WELRORA.DatabaseFunctionality
{
    /// <summary>
    /// Times a database operation (a using block). When the block takes longer than the limit,
    /// the overrun is traced, or handed to the user when showMessage is set, and the action runs.
    /// </summary>
    public sealed class EntityTimer : IDisposable
    {
        private readonly Action _onTooLong;
        private readonly bool _showMessage;
        private readonly string _description;
        private readonly TimeSpan _limit;
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public EntityTimer(Action onTooLong, bool showMessage, string description, TimeSpan limit)
        {
            _onTooLong = onTooLong;
            _showMessage = showMessage;
            _description = description;
            _limit = limit;
        }

        public void Dispose()
        {
            _watch.Stop();
            if (_watch.Elapsed > _limit)
            {
                new WELRORAApplicationException($"'{_description}' took {_watch.Elapsed.TotalSeconds:F1} s (limit {_limit.TotalSeconds:F1} s)").HandleException(_showMessage);
                _onTooLong?.Invoke();
            }
        }
    }
}
