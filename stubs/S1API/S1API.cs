// Stand-in for S1API, the modding API over the game: the clock and the player's cash. The host
// sets the time of day; the balance starts at nothing.
namespace S1API.GameTime
{
    public static class TimeManager
    {
        /// <summary>The time of day as 24-hour hhmm, e.g. 1330.</summary>
        public static int CurrentTime { get; set; } = 1200;
        public static int GetMinutesFrom24HourTime(int hhmm) => hhmm / 100 * 60 + hhmm % 100;
    }
}

namespace S1API.Money
{
    public static class Money
    {
        private static float _cash;
        public static float GetCashBalance() => _cash;
        public static void ChangeCashBalance(float amount, bool visualizeChange = true, bool playCashSound = false) => _cash += amount;
    }
}
