/// <summary>
/// First-order low-pass filter: each sample moves the output by factor of the way to the input
/// (1 follows at once, near 0 smooths hard). The output starts at 0.
/// </summary>
public class DPMotionLPF
{
    float factor;
    float output;

    public DPMotionLPF(float factor)
    {
        this.factor = factor;
    }

    public float LowPass(float input)
    {
        output += factor * (input - output);
        return output;
    }

    public float Filter(float input)
    {
        return LowPass(input);
    }
}
