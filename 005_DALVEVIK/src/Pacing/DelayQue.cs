namespace DALVEVIK.Pacing
{
    /// <summary>
    /// An empty que that does nothing but carry a label.
    /// </summary>
    public class DelayQue : PaceQue
    {
        public string Label = "";

        /// <summary>
        /// The whole parameter string becomes the label. The cue has only timing value.
        /// </summary>
        public DelayQue(float timing, string parameters)
            : base(timing)
        {
            Label = parameters;
        }

        public override void Execute()
        {
        }
    }
}
