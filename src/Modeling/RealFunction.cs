namespace ValleVik.Modeling
{
    /// <summary>
    /// Target function of an optimization: parameter values to a function value.
    /// </summary>
    public delegate double RealFunction(double[] p);

    /// <summary>
    /// Function of one variable, used in line searches.
    /// </summary>
    public delegate double SingleValueFunction(double x);
}
