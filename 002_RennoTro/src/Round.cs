namespace RennoTro
{
    /// <summary>
    /// One finished lap of a session; ElapsedTime is in milliseconds.
    /// </summary>
    public class Round
    {
        public double Calories;
        public double Distance;
        public long ElapsedTime;
        public double MaxAltitude;
        public double MaxSpeed;
    }
}
