namespace AllaVik
{
    /// <summary>
    /// small class to hold the progress data the firmware upload
    /// </summary>
    public class ZalmetroProgress
    {
        public int Sent = 0;
        public int Total_count_of_telegrams = 0;

        public double CalcProgress
        {
            get
            {
                // Returns 0 when there is nothing to send, to avoid division by zero. Example: 30
                // of 120 gives 0.25.
                if (this.Total_count_of_telegrams != 0)
                {
                    return ((double)this.Sent / (double)this.Total_count_of_telegrams);
                }
                else
                    return 0;
            }
        }
    }
}
