using UnityEngine;

public class LS_Utility
{
    /// <summary>
    /// Maps value into [lower, upper) by whole cycles. For example, with value 370, lower 0 and
    /// upper 360, it returns 10, and with value -30 it returns 330. Swapped bounds are reordered.
    /// Equal bounds give a zero cycle and divide by zero.
    /// </summary>
    public static float WrapValue(float value, float lower, float upper)
    {  
        // ensure that the values are ordered correctly - probably doesn't need to be used for optimized code
        if (upper <= lower)
        {
            float temp = upper;
            upper = lower;
            lower = temp;
        }  

        // Calculate cycle length and normalize the range to zero  
        float cycle = upper - lower;  

        // calculate the number of cycles in the value  
        float division = Mathf.Floor((value - lower) / cycle);  

        // add or subtract the necessary cycles until we are within the range 
        return (value - (division * cycle));
    }
}
