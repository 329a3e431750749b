using System;
using System.Collections.Generic;
using ValleVik.Common;

namespace ValleVik.Modeling
{
  /// <summary>
  /// A common base class and interface for Optimization methods. Used when adding new methods.
  /// </summary>
  public abstract class Optimization : IModelingComponent
  {
    /// <summary>
    /// Counts calls to Iterate, not Step calls; reset to zero by Reset and Init.
    /// </summary>
    private int iterations;
    private int functioncalls;
    private RealFunction targetfunc = null;

    /// <summary>
    /// Starts at double.MaxValue so an absolute-tolerance stop cannot fire before the first
    /// function evaluation.
    /// </summary>
    private double lastFunctionValue = double.MaxValue;

    private List<StopCondition> stopConditions = new List<StopCondition>();
    private List<Constraint> constraints = new List<Constraint>();

    /// <summary>
    /// Full-length parameter array, hidden entries included, that UpdateParameters and the bound
    /// constraints write into; it is reused on every evaluation rather than reallocated.
    /// </summary>
    private double[] limited = null;
    /// <summary>
    /// Holds the previous point after each Iterate swap, so convergence tests read the step from
    /// it.
    /// </summary>
    private double[] delta = null;
    private double[] currentParams = null;
    private double[] initialParams = null;
    private ParameterList initial = null;
    private double lastPenalty = 0d;
    public IFitMetric Metric = SumOfSquaresMetric.SumOfSquares;

    /// <summary>
    /// Gets the number of parameters used in this optimization.
    /// </summary>
    protected int NumberOfParametersInUse {
      get { return initialParams.Length; }
    }

    public delegate void IterationEventHandler(object sender, IterationEventArgs e);
    public delegate OptimizationStatus StopCondition(Vector v);
    /// <summary>
    /// A constraint receives the full parameter array, may return a clamped copy or the shared
    /// limited array, and reports a non-negative penalty through p; only positive penalties are
    /// summed.
    /// </summary>
    public delegate double[] Constraint(double[] v, out double p);

    private IterationEventHandler iterationHandlers = null;
    /// <summary>
    /// An event that is triggered at each iteration.
    /// </summary>
    public event IterationEventHandler IterationNotify {
      // Lock-free add: retries the combine until no other thread has replaced the handler between
      // the read and the swap.
      add {
        IterationEventHandler oldValue, newValue;
        do {
          oldValue = iterationHandlers;
          newValue = (IterationEventHandler) System.Delegate.Combine(oldValue, value);
        } while (System.Threading.Interlocked.CompareExchange(ref iterationHandlers, newValue, oldValue) != oldValue);
      }
      // Same compare-and-swap loop as add, so concurrent subscribe and unsubscribe calls never
      // lose a handler.
      remove {
        IterationEventHandler oldValue, newValue;
        do {
          oldValue = iterationHandlers;
          newValue = (IterationEventHandler)System.Delegate.Remove(oldValue, value);
        } while (System.Threading.Interlocked.CompareExchange(ref iterationHandlers, newValue, oldValue) != oldValue);
      }
    }
    /// <summary>
    /// The model function modified for current optimization conditions: penalty is added to the target function value if optimization is invalid.
    /// </summary>
    public RealFunction ConstrainedTargetFunction {
      get {
        return new RealFunction(ConstrainedFunction);
      }
    }

    /// <summary>
    /// Initial parameters. To reset the process, use the reset method.
    /// </summary>
    virtual public ParameterList InitialParams {
      set {
        // Stored as a clone so later edits to the caller's list do not change the starting point
        // of a running fit.
        initial = (ParameterList)value.Clone();
      }
      get {
        return initial;
      }
    }

    /// <summary>
    /// Number of iterations so far.
    /// </summary>
    public int Iterations {
      get { return iterations; }
    }

    /// <summary>
    /// Number of function calls so far.
    /// </summary>
    public int FunctionCalls {
      get { return functioncalls; }
    }

    public bool ConstraintTriggered {
      get { return lastPenalty > 0; }
    }

    /// <summary>
    /// Visible parameters only are optimised; hidden ones keep their values and are merged back in
    /// UpdateParameters.
    /// </summary>
    private void SetParametersAndLimits(ParameterList p) {
      ParameterList visible = p.Visible;

      currentParams = new double[visible.Count];
      initialParams = new double[visible.Count];
      delta = new double[visible.Count];
      for (int i = 0; i < visible.Count; i++) {
        OptimizationParameter pr = visible[i];
        currentParams[i] = pr.Value;
        initialParams[i] = pr.Value;
                
        // Infinite bounds add no constraint, so unbounded parameters cost nothing per evaluation.
        // The bounds take the index in the full list, hidden parameters included.
        if (!double.IsNegativeInfinity(pr.Minimum)) SetFloor(p.IndexOf(pr), pr.Minimum);
        if (!double.IsPositiveInfinity(pr.Maximum)) SetCeiling(p.IndexOf(pr), pr.Maximum);
      }
    }

    /// <summary>
    /// Initializes the optimizer. Should always be called before optimization starts.
    /// </summary>
    virtual public void Init() {
      BaseReset(true);
    }

    /// <summary>
    /// Resets the optimizer.
    /// </summary>
    /// <param name="resetParams">Also reset optimization parameters.</param>
    virtual public void Reset(bool resetParams) {
      BaseReset(resetParams);
    }

    /// <summary>
    /// Counters are always cleared; constraints, stop conditions and starting point are rebuilt
    /// only when resetParams is true, so Reset(false) keeps the current position.
    /// </summary>
    private void BaseReset(bool resetParams) {
      iterations = 0;
      functioncalls = 0;

      lastFunctionValue = double.MaxValue;
      if (resetParams) {
        // Constraints and stops are cleared before limits are re-added, otherwise each reset would
        // stack duplicate bounds and iteration limits.
        ClearConstraints();
        ClearStops();
        SetParametersAndLimits(initial);
        // The iteration limit is added again here because ClearStops removed it.
        SetMaxIterations();

        iterations = 0;
        functioncalls = 0;
        limited = (double[])initial;
      }
    }

    /// <summary>
    /// Resets the optimizer. All aspects are reset, not only parameters.
    /// </summary>
    public void Reset() {
      Reset(true);
    }

    /// <summary>
    /// Adds a new constraint function array.
    /// </summary>
    /// <param name="cns"></param>
    public void AddConstraint(Constraint[] cns) {
      foreach (Constraint c in cns)
        constraints.Add(c);
    }

    /// <summary>
    /// Removes an old constraint function array.
    /// </summary>
    /// <param name="cns"></param>
    public void RemoveConstraint(Constraint[] cns) {
      foreach (Constraint c in cns)
        constraints.Remove(c);
    }

    /// <summary>
    /// Clears all constraints.
    /// </summary>
    public void ClearConstraints() {
      constraints.Clear();
    }

    /// <summary>
    /// Adds a new stop condition to the optimization.
    /// Optimizer's stop() function will call all stop conditions.
    /// </summary>
    /// <param name="stopcondition"></param>
    public void AddStop(StopCondition stopcondition) {
     // Duplicate delegates are ignored so a condition is not evaluated twice per iteration.
     if (!stopConditions.Contains(stopcondition)) stopConditions.Add(stopcondition); 
    }

    /// <summary>
    /// Adds a new stop condition to the optimization.
    /// Optimizer's stop() function will call all stop conditions.
    /// </summary>
    /// <param name="scs"></param>
    public void AddStop(StopCondition[] scs) {
      foreach (StopCondition sc in scs)
        if(!stopConditions.Contains(sc)) stopConditions.Add(sc);
    }

    /// <summary>
    /// Remove existing stop conditions. Current conditions from the specified array are removed.
    /// </summary>
    /// <param name="scs"></param>
    public void RemoveStop(StopCondition[] scs) {
      foreach (StopCondition s in scs)
        stopConditions.RemoveAll(delegate(StopCondition sc) { return s.Equals(sc); });
    }

    /// <summary>
    /// Clears all stop conditions.
    /// </summary>
    public void ClearStops() {
      stopConditions.Clear();
    }

    /// <summary>
    /// Retrieves optimizer stop condition currently in use.
    /// </summary>
    /// <returns></returns>
    public StopCondition[] GetStops() {
      return stopConditions.ToArray();
    }

    /// <summary>
    /// Gets currently used constraints.
    /// </summary>
    /// <returns></returns>
    public IList<Constraint> GetConstraints() {
      // Returns the live list, so changes made through it affect the running optimisation.
      return constraints;
    }

    /// <summary>
    /// Expands the visible-only vector p into full parameter order; p must have exactly
    /// VisibleCount entries, in the same order as the visible parameters.
    /// </summary>
    private double[] UpdateParameters(double[] p) {
      int j = 0;
      for (int i = 0; i < initial.Count; i++) {
        OptimizationParameter pr = initial[i];
        if (!pr.Hidden) {
          limited[i] = p[j];
          j++;
        } else
          limited[i] = pr.Value;
      }

      return limited;
    }

    /// <summary>
    /// Every evaluation counts as a function call, including the line-search calls made inside one
    /// Step.
    /// </summary>
    private double ConstrainedFunction(double[] par) {
      functioncalls++;
      double[] tp = UpdateParameters(par);
      lastPenalty = 0;
      double penalty = 0;
      // Constraints run in insertion order and each receives the previous one's output, so a later
      // bound sees already clamped values.
      foreach (Constraint c in constraints) {
        tp = c(tp, out penalty);
        if (penalty > 0)
          lastPenalty += penalty;
      }

      // The target function is evaluated at the clamped point, and the penalty pushes the
      // optimiser back toward the allowed region.
      lastFunctionValue = targetfunc(tp) + lastPenalty;
      // NaN or infinite results become MaxValue so comparisons in the line search still order them
      // as worst.
      if (double.IsNaN(lastFunctionValue) || double.IsInfinity(lastFunctionValue))
        lastFunctionValue = double.MaxValue;
      return lastFunctionValue;
    }

    /// <summary>
    /// The first condition that returns anything other than Continue wins; later conditions are not
    /// evaluated for that iteration.
    /// </summary>
    private OptimizationStatus Stop(double[] p) {
      if (stopConditions.Count > 0) 
        foreach (StopCondition sc in stopConditions) {
          OptimizationStatus status = sc((Vector)p);
          if (status != OptimizationStatus.Continue)
            return status;
        }

      return OptimizationStatus.Continue;
    }

    /// <summary>
    /// Sets new, optimized target function that is then optimized.
    /// </summary>
    /// <param name="function"></param>
    virtual public void SetTargetFunction(RealFunction function) {
      targetfunc = function;
    }    

    /// <summary>
    /// Computes one iteration.
    /// </summary>
    /// <returns>Optimization status</returns>
    public OptimizationStatus Iterate() {
      // Step writes the new point into delta; the difference is then taken into currentParams, and
      // the swap leaves the new point in currentParams and the step in delta.
      Step(currentParams, ref delta);
      Vector.Dif(delta, currentParams, ref currentParams);
      double[] swap = delta;
      delta = currentParams;
      currentParams = swap;
      iterations++;

      // Handlers receive the parameter list built from the new point after the step.
      if (iterationHandlers != null)
        iterationHandlers(this, new IterationEventArgs((ParameterList) currentParams));
      return Stop(currentParams);
    }

    /// <summary>
    /// Computes a given number of iterations
    /// </summary>
    /// <param name="n"></param>
    /// <remarks>Stops if optimization stop condition is met</remarks>
    /// <returns>Optimization status</returns>
    public OptimizationStatus Iterate(int n) {
      OptimizationStatus status = OptimizationStatus.Continue;
      for (int i = 0; i < n && status == OptimizationStatus.Continue; i++)
        status = Iterate();

      return status;
    }

    /// <summary>
    /// Computes iterations until one of terminating conditions is reached.
    /// </summary>
    /// <returns></returns>
    public OptimizationStatus IterateUntilStop() {
      OptimizationStatus status = OptimizationStatus.Continue;
      // Terminates only through a stop condition; with all stops cleared this loop never ends.
      while (status == OptimizationStatus.Continue )
        status = Iterate();

      return status;
    }

    /// <summary>
    /// Gets the location of minimum of target function.
    /// </summary>
    /// <returns></returns>
    public ParameterList GetMinimum() {
      // Hidden parameters keep their initial values; visible ones are filled from currentParams in
      // order.
      ParameterList n = (ParameterList)initial.Clone();
      int j = 0;
      for(int i=0; i<n.Count; i++) {
        if (!n[i].Hidden) {
          n[i].Value = currentParams[j];
          j++;
        }
      }

      return n;
    }

    /// <summary>
    /// Returns the minimal value of target function
    /// </summary>
    /// <returns></returns>
    public double AtMinimum() {
      // Evaluated at the reported minimum, as the last evaluation may have been a probe elsewhere.
      return ConstrainedFunction(currentParams);
    }

    /// <summary>
    /// Max number of iterations. Should be re-set if stop conditions are reset.
    /// </summary>
    /// <param name="n"></param>
    public void SetMaxIterations(int n) {
      MaximumIterations = n;
      SetMaxIterations();
    }

    /// <summary>
    /// Sets the max number of iterations according to MaximumIterations property.
    /// Adds an iteration stop condition.
    /// </summary>
    public void SetMaxIterations() {
      // The delegate reads MaximumIterations on every call, so later changes to the limit take
      // effect without re-adding it.
      StopCondition maxiter = delegate(Vector v) {          
        return iterations >= MaximumIterations ? OptimizationStatus.Abort : OptimizationStatus.Continue;
      };

      // Each call adds another condition without removing earlier ones, which is harmless because
      // all of them read the same limit.
      stopConditions.Add(maxiter);
    }

    /// <summary>
    /// Stop optimization when minimal value goes under certain value.
    /// Adds an absolute tolerance stop condition.
    /// </summary>
    /// <param name="d">Absolute tolerance.</param>
    public void SetAbsoluteTolerance(double d) {
      StopCondition tol = delegate(Vector c) {
        // Compares the penalised function value, so a point outside the bounds rarely satisfies
        // this.
        return AtMinimum() < d ? OptimizationStatus.MinimumFound : OptimizationStatus.Continue;
      };

      stopConditions.Add(tol);
    }

    /// <summary>
    /// Sets convergence criterion: stop optimization when dispersion gets small enough.
    /// Adds a convergence criterion.
    /// </summary>
    /// <param name="d"></param>
    public void SetConvergence(double d) {
      if (d < 0) throw new OptimizationException("Can't set negative convergence criterion");
      
      StopCondition conv = delegate(Vector c) {
        // Uses the Euclidean norm of the last step, which has the same units as the parameters.
        return Vector.Norm(delta) < d ? OptimizationStatus.MinimumFound : OptimizationStatus.Continue;
      };

      stopConditions.Add(conv);
    }

    int deltaCount = 0;
    /// <summary>
    /// Sets convergence when dp/p becomes small enough.
    /// </summary>
    /// <param name="c"></param>
    public void SetRelativeConvergence(double c) {
      // The counter is shared by the instance, so only one relative-convergence condition should
      // be active at a time.
      if (c < 0) throw new OptimizationException("Can't set negative convergence criterion");
      
      this.deltaCount = 0;
      StopCondition conv = delegate(Vector p) {        
        // A zero parameter is skipped rather than divided by, so it never blocks convergence.
        for (int i = 0; i < p.Length; i++) {          
          double d = delta[i], p2 = p[i];
          double dp = d;
          if (p[i] != 0) {
            dp = dp / (d + p2);
            if (dp * dp > c) {
              deltaCount = 0;
              return OptimizationStatus.Continue;
            }
          }
        }

        // Requires more than one full sweep of small relative steps in a row; with 3 parameters,
        // the fifth consecutive passing check returns MinimumFound.
        if (deltaCount++ > currentParams.Length)
          return OptimizationStatus.MinimumFound;

        return OptimizationStatus.Continue;
      };

      stopConditions.Add(conv);
    }

    /// <summary>
    /// Sets ceiling (upper boundary) for a single parameter.
    /// </summary>
    /// <param name="parameter"></param>
    /// <param name="limit"></param>
    public void SetCeiling(int parameter, double limit) {
      // parameter is an index into the full list, and the delegate reads v, the full parameter
      // array, at the same index.
      Constraint max = delegate(double[] v, out double p) {
        double dif = v[parameter] - limit;
        p = 0;
        if (dif > 0) {
          // Writes the limit into the shared limited array and returns that array rather than a
          // copy.
          p = GetPenalty(dif);
          limited[parameter] = limit;
          return limited;
        }

        return v;
      };

      constraints.Add(max);
    }

    /// <summary>
    /// Sets lower boundary (floor) for a single parameter.
    /// </summary>
    /// <param name="parameter">Index of parameter modified.</param>
    /// <param name="limit"></param>
    public void SetFloor(int parameter, double limit) {
      Constraint min = delegate(double[] v, out double p) {
        double dif = limit - v[parameter];
        p = 0;
        if (dif > 0) {
          p = GetPenalty(dif);
          limited[parameter] = limit;
          return limited;
        }

        return v;
      };

      constraints.Add(min);
    }

    double[] ceilings = null;

    /// <summary>
    /// Sets upper boundaries (ceiling) for all parameters. 
    /// If any of parameters goes higher than adjusted, the parameter array is set to nearest neighbour in adjusted parameter space.
    /// Only affects visible parameters. Hidden parameters are not constrained.
    /// </summary>
    /// <param name="limits"></param>
    public void SetCeiling(double[] limits) {
      // Limits are given in full-list order and compacted to visible-only order, so limits.Length
      // must match the full parameter count.
      ceilings = new double[initial.VisibleCount];

      int j = 0;
      for (int i = 0; i < limits.Length; i++)
        if (!initial[i].Hidden) {
          ceilings[j] = limits[i];
          j++;
        }

      Constraint max = Ceil;
      constraints.Add(max);
    }

    private double[] Ceil(double[] p, out double penalty) {
      penalty = 0;
      for (int i = 0; i < ceilings.Length; i++) {
        double v = p[i];
        double c = ceilings[i];
        double dif = v - c;
        // Every slot is written, whether or not it was clamped, so the returned array is fully
        // consistent.
        limited[i] = dif < 0 ? v : c;
        penalty += GetPenalty(dif);
      }

      return limited;
    }

    /// <summary>
    /// Sets lower boundaries (floor) for all parameters. 
    /// If any of parameters goes lower than adjusted, the corresponding parameter is set to nearest neighbour in adjusted parameter space.
    /// Only affects visible parameters. Hidden parameters are not constrained.
    /// </summary>
    /// <param name="limits"></param>
    public void SetFloor(double[] limits) {
      floors = new double[initial.VisibleCount];

      int j = 0;
      for (int i = 0; i < limits.Length; i++)
        if (!initial[i].Hidden) {
          floors[j] = limits[i];
          j++;
        }

      Constraint max = Floor;
      constraints.Add(max);
    }

    private double[] Floor(double[] p, out double penalty) {
      penalty = 0;
      for (int i = 0; i < floors.Length; i++) {
        double v = p[i];
        double c = floors[i];
        double dif = c - v;
        limited[i] = dif < 0 ? v : c;
        penalty += GetPenalty(dif);
      }

      return limited;
    }

    private double[] floors = null;

    /// <summary>
    /// The penalty is zero inside the limits, grows quadratically up to a difference of 1 and then
    /// approaches MaxValue. For example dif 0.1 gives 0.005·MaxValue and dif 3 gives 0.9·MaxValue.
    /// </summary>
    private static double GetPenalty(double dif) {
      double penalty = 0;
      if (dif > 0) {
        if (dif > 1)
          penalty = double.MaxValue * (1 - 1 / (dif * dif + 1));
        else
          penalty = 0.5 * dif * dif * double.MaxValue;
      }

      return penalty;
    }

    /// <summary>
    /// Sets range (floor, ceiling) for a parameter.
    /// </summary>
    /// <param name="parameter"></param>
    /// <param name="floor">Lower boundary</param>
    /// <param name="ceiling">Upper boundary</param>
    public void SetRange(int parameter, double floor, double ceiling) {
      // Two separate constraints are added, so each evaluation pays for both.
      SetCeiling(parameter, ceiling);
      SetFloor(parameter, floor);
    }

    /// <summary>
    /// Sets ranges (floors, ceilings) for all parameters.
    /// If any of parameters go out of their set ranges, the corresponding value is replaced by the nearest neighbour from adjusted parameter space.
    /// Only affects visible parameters. Hidden parameters are not constrained.
    /// </summary>
    /// <param name="floor"></param>
    /// <param name="ceiling"></param>
    public void SetRange(double[] floor, double[] ceiling) {
      floors = new double[initial.VisibleCount];
      ceilings = new double[initial.VisibleCount];

      int j = 0;
      for (int i = 0; i < floor.Length; i++) {
        if (!initial[i].Hidden)
          floors[j] = floor[i];
        if (!initial[i].Hidden) {
          ceilings[j] = ceiling[i];
          j++;
        }
      }

      Constraint range = Range;
      constraints.Add(range);
    }

    /// <summary>
    /// The ceiling is tested first, so when floor exceeds ceiling an out-of-range value is clamped
    /// to the ceiling.
    /// </summary>
    private double[] Range(double[] p, out double penalty) {
      penalty = 0;
      for (int i = 0; i < floors.Length; i++) {
        double v = p[i];
        double f = floors[i];
        double c = ceilings[i];
        double dif;
        if (v > c) {
          dif = v - c;
          limited[i] = c;
          penalty += GetPenalty(dif);
        } else if (v < f) {
          dif = f - v;
          limited[i] = f;
          penalty += GetPenalty(dif);
        } else
          limited[i] = v;
      }

      return limited;
    }

    /// <summary>
    /// Sets a n-sphere constraint for given parameters.
    /// </summary>
    /// <param name="center"></param>
    /// <param name="radius"></param>
    /// <remarks>Not implemented.</remarks>
    public void SetRadius(Vector center, double radius) {
      Constraint sphereConstraint = delegate(double[] v, out double dif) {
        Vector offset = (Vector)v - center;
        dif = radius * radius - (offset * offset);
        return v;
      };

      constraints.Add(sphereConstraint);
    }        

    /// <summary>
    /// Performs parameter optimization step. Declared internal and called only from the base abstract class Optimization.
    /// Can be used if new optimization technique needs to be implemented.
    /// </summary>
    /// <param name="oldParams">Current parameters.</param>
    /// <param name="newParams">Optimized parameters.</param>
    protected abstract void Step(double[] oldParams, ref double[] newParams);

    /// <summary>
    /// Clones object instance.
    /// </summary>
    /// <returns></returns>
    /// <remarks>Implements ICloneable.</remarks>
    public object Clone() {
      // The clone gets its own lists, rebuilt from the initial parameters, so its bounds and
      // iteration limit read its own state; stops added to this instance after Init are not
      // carried over.
      Optimization o = (Optimization)MemberwiseClone();
      o.stopConditions = new List<StopCondition>();
      o.constraints = new List<Constraint>();
      if (initial != null) o.BaseReset(true);
      return o;
    }

    public override string ToString() {
      return AtMinimum().ToString() + " | " + GetMinimum().ToString();      
    }

    /// <summary>
    /// Sets a maximum number of iterations this method should compute. After the number is reached, optimization should stop.
    /// </summary>
    public abstract int MaximumIterations { get; set; }
  }

  /// <summary>
  /// An implementation of Brent method. Adapted from R. Brent: Algorithms for Minimizing without Derivatives, Prentice-Hall, 1973
  /// </summary>
  [Optimization(Name = "Powell-Brent", Description = "Powell-Brent optimization method.")]
  public class PowellBrent : Optimization {
    /// <summary>
    /// Smallest initial step along each axis, and also the fallback when a range gives no usable
    /// step size.
    /// </summary>
    private const double powellDelta = 1e-3;
    private double[] dir = null, cp = null;
    private double[][] dirmat = null;
    private double[] currentDir;
    private double fret;
    private double[] nextPoint = null;
    private bool firstIteration = true;
    private bool terminated = false;
    
    /// <summary>
    /// Maximum number of iterations this optimization method will do before stopping.
    /// </summary>
    [ValueInput(Name = "Max iterations", Description="Maximum number of iterations method will run", DefaultValue = true)]
    public int MaxIterations = 20;
    /// <summary>
    /// Minimum tolerance. If the difference to the previous iteration is smaller than minimum tolerance, the current iteration stops.
    /// </summary>
    [ValueInput(Name = "Minimum tolerance", Description = "If the difference to the previous iteration is smaller than minimum tolerance, the current iteration stops", DefaultValue = true)]
    public double MinimumTolerance = 1e-24;

    /// <summary>
    /// Maximum number of iterations, mapped to MaxIterations.
    /// </summary>
    public override int MaximumIterations {
      get { return MaxIterations; }
      set { MaxIterations = value; }
    }

    /// <summary>
    /// Evaluates the objective at cp + t·currentDir; nextPoint is reused, so the result must be
    /// consumed before the next call.
    /// </summary>
    private double LineFunction(double t) {
      for (int i = 0; i < nextPoint.Length; i++)
        nextPoint[i] = cp[i] + currentDir[i] * t;

      return ConstrainedTargetFunction(nextPoint);
    }

    private void ResetDeltas() {
      for(int i=0; i<dirmat.Length; i++) {
        dir[i] = 0;
        double d;
        if (InitialParams != null) {
          OptimizationParameter p = InitialParams[i];
          // The initial step is one twentieth of the parameter range, kept between powellDelta and
          // 1. For example, a range of 0 to 3 gives 0.15.
          d = (p.Maximum - p.Minimum) / 20;
          // Infinite bounds make d infinite or NaN, so powellDelta is used instead.
          if (double.IsNaN(d) || double.IsInfinity(d) || d < powellDelta)
            d = powellDelta;
          if (d > 1)
            d = 1;
        } else
          d = powellDelta;
        dirmat[i][i] = d;
        for (int j = 0; j < dirmat[i].Length; j++)
          if (i != j)
            dirmat[i][j] = 0;
      }
    }

    /// <summary>
    /// fullReset rebuilds the arrays for the current parameter count; otherwise only the next Step
    /// is forced to restart with fresh directions.
    /// </summary>
    private void ResetDirections(bool fullReset) {
      if (fullReset) {
        int pars = NumberOfParametersInUse;

        dir = new double[pars];
        dirmat = new double[pars][];
        nextPoint = new double[pars];
        for (int i = 0; i < pars; i++)
          dirmat[i] = new double[pars];
      }

      firstIteration = true;
    }

    /// <summary>
    /// Initializes Brent's optimization method.
    /// </summary>
    public override void Init() {
      base.Init();
      ResetDirections(true);
    }

    /// <summary>
    /// Resets internal data to initial parameters. 
    /// </summary>
    /// <param name="resetParameters">If set to true, also resets parameters of optimization method.</param>
    public override void Reset(bool resetParameters) {
      base.Reset(resetParameters);
      ResetDirections(false);
    }

    /// <summary>
    /// Performs parameter optimization step. Declared internal and called only from the base abstract class Optimization.
    /// Can be used if new optimization technique needs to be implemented.
    /// </summary>
    /// <param name="par">Current parameters.</param>
    /// <param name="newParams">Optimized parameters.</param>
    protected override void Step(double[] par, ref double[] newParams) {            
      // The starting value and axis directions are prepared lazily, so the parameter count is
      // known and the constraints are already in place.
      if (firstIteration) {
        terminated = false;
        fret = ConstrainedTargetFunction(par);
        ResetDeltas();
        firstIteration = false;
      }

      // Once terminated, the point is copied unchanged, so delta becomes zero and convergence
      // conditions can fire.
      if (terminated) {                
        Array.Copy(par, newParams, newParams.Length);
        return;
      }

      double fp = fret;
      int largestDifIndex = 0;
      double largestDif = 0;

      double[] temp = par;
      // One line minimisation per direction; the direction with the largest decrease is remembered
      // for the direction-replacement test.
      for (int i = 0; i < NumberOfParametersInUse; i++) {
        double pos1 = fret;
        currentDir = dirmat[i];
        cp = temp;

        // Each search starts from the previous search's result, because temp is set to newParams
        // after the first direction.
        fret = Linemethod.LineMinimum(LineFunction, temp, currentDir, newParams, dir);        

        temp = newParams;
        double dif = pos1 - fret;
        if (dif > largestDif) {
          largestDif = dif;
          largestDifIndex = i;
        }
      }

      cp = newParams;
      double biggerdif = fp - fret;
      double base2 = 2 * Math.Abs(biggerdif);
      // Relative stopping test: terminates when twice the sweep's decrease is no more than
      // MinimumTolerance times the sum of magnitudes.
      double base3 = MinimumTolerance * (Math.Abs(fp) + Math.Abs(fret));
      terminated = base2 <= base3;      
      if (!terminated) {        
        Vector.Dif(cp, par, ref dir);
        currentDir = dir;
        // Evaluates the extrapolated point 2·new − old, because cp already holds the new point and
        // dir holds the step.
        double fmedian = LineFunction(1);
        double fer2 = fret - fmedian;

        if (fer2 > 0) {
          double t = fp - fret - largestDif;
          double t2 = fp - fmedian;

          // Powell's test: the average direction replaces the direction of largest decrease only
          // when this inequality holds.
          if (largestDif * t2 * t2 > 2 * (biggerdif - fer2) * t * t) {
            // Swaps rows rather than reallocating them, so dirmat keeps exactly
            // NumberOfParametersInUse distinct arrays.
            int lindex = NumberOfParametersInUse - 1;
            double[] swap = dirmat[lindex];
            dirmat[lindex] = dirmat[largestDifIndex];
            fret = Linemethod.LineMinimum(LineFunction, cp, dir, cp, dirmat[lindex]);
            // The last direction takes the place of the largest decrease, the new direction
            // becomes the last, and the row left over is the next work array.
            dirmat[largestDifIndex] = swap;
            swap = dirmat[lindex];
            dirmat[lindex] = dir;
            dir = swap;
          }
        }      
      }

    }
  }
}
