using System;
using System.Collections.Generic;
using ValleVik.Common;
using System.Reflection;

namespace ValleVik.Modeling {
  /// <summary>
  /// An abstract base class for common methods that all models ought to implement. Not return type specific.
  /// </summary>
  public abstract class BaseModel : IModel {
    private FieldInfo[] parameterInfoList;
    private ParameterList initParams = null, currentParams = null;

    private ISeries lastSimulation = null;
    private ISeries initialSimulation = null;

    /// <summary>
    /// Simulation result.
    /// </summary>
    [DataOutput(Name = "Simulation result")]
    public IPlot Result = null;

    private DataUnit resultUnit = DataUnit.Unknown;
    
    /// <summary>
    /// Instantiates a new model.
    /// </summary>
    public BaseModel() {      
      // Identify model parameters from model. Sort parameters by their priority.
      parameterInfoList = this.GetType().GetFields();      
      // Only public fields marked with ParameterAttribute become model parameters.
      parameterInfoList = Array.FindAll(parameterInfoList, delegate(FieldInfo f) { return f.GetCustomAttributes(typeof(ParameterAttribute), false).Length > 0; });
      Array.Sort(parameterInfoList, delegate(FieldInfo a, FieldInfo b) {
        ParameterAttribute pa = a.GetCustomAttributes(typeof(ParameterAttribute), false)[0] as ParameterAttribute;
        ParameterAttribute pb = b.GetCustomAttributes(typeof(ParameterAttribute), false)[0] as ParameterAttribute;
        // Higher priority comes first, then display name, then field name, so the order is stable
        // and independent of reflection order.
        int comparison = pb.Priority.CompareTo(pa.Priority);
        if (comparison == 0)
          comparison = pa.Name.CompareTo(pb.Name);
        if (comparison == 0)
          comparison = a.Name.CompareTo(b.Name);
        return comparison;
      });
    }

    /// <summary>
    /// Currently modeled reference values. Setting this property calls model data initialization -method.
    /// </summary>
    public ISeries CurrentSimulation {
      set {
        SetSimulation(value);        
      }
      get {
        return lastSimulation;
      }
    }

    /// <summary>
    /// Performs simulation on a given series and returns the resulting simulation.
    /// </summary>
    /// <param name="simulation">Series of reference data as a function of independent component (time for AIF or concentration for Tissue models).</param>
    /// <returns></returns>
    virtual public ISeries Simulate(ISeries simulation) {
      SetSimulation(simulation);
      return Simulate();
    }

    /// <summary>
    /// Sets new simulation data and keeps in record its unit.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="u"></param>
    public void SetSimulation(ISeries s, DataUnit u) {
      SetSimulationUnit(u);
      SetSimulation(s);
    }

    /// <summary>
    /// Sets current simulation unit, for example from the result of simulation.
    /// </summary>
    /// <param name="u"></param>
    public void SetSimulationUnit(DataUnit u) {
      resultUnit = u;
    }

    /// <summary>
    /// Simulation unit.
    /// </summary>
    public DataUnit SimulationUnit {
      get {
        // A null unit is replaced with Unknown so callers never see null.
        if ((Unit)resultUnit == null) resultUnit = DataUnit.Unknown;
        return resultUnit;
      }
    }

    /// <summary>
    /// Setting simulation sets also the unit of simulation.
    /// </summary>
    /// <param name="s">Simulation data. For example concentration by time.</param>
    virtual public void SetSimulation(ISeries s) {
      // A new Result is built only when its length, unit or simulation unit no longer match;
      // otherwise Result is reused and overwritten.
      if (Result == null || lastSimulation == null || lastSimulation.Length != s.Length || lastSimulation.Unit != s.Unit || (Unit)SimulationUnit != (Unit)Result.Values.Unit) {
        DataSeries model = new DataSeries(s.Length, SimulationUnit);
        Result = new Plot(model, s);
      }

      lastSimulation = s;
    }

    /// <summary>
    /// Reset conditions currently in use and use initial conditions from now on until changed again with this method. Aka initialize model.
    /// </summary>
    virtual public void Init() {          
      // Cloned so later fitting does not change the values restored by Reset.
      initParams = (ParameterList)GetParameters().Clone();
      if (CurrentSimulation != null)
        initialSimulation = (ISeries)CurrentSimulation.Clone();
    }

    /// <summary>
    /// Reset current model data to initial conditions.
    /// </summary>
    virtual public void Reset() {
      if (initialSimulation != null)
        SetSimulation(initialSimulation);
      // Throws if Init has not been called, because initParams is still null.
      SetParameters(initParams);
    }

    /// <summary>
    /// Sets value for a model parameter.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="pvalue"></param>
    /// <returns></returns>
    public bool SetParameter(string name, OptimizationParameter pvalue) {
      foreach (FieldInfo field in parameterInfoList) {
        if (field.Name == name) {
          field.SetValue(this, pvalue);
          currentParams = null;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Retrieves value for a parameter.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public OptimizationParameter GetParameter(string name) {
      foreach (FieldInfo field in parameterInfoList) {
        Object value = field.GetValue(this);
        if (field.Name == name && value is OptimizationParameter)
          return (OptimizationParameter)value;
      }

      throw new JALTETORException("No parameter " + name + " found");
    }

    /// <summary>
    /// Sets parameters for this modeler.
    /// </summary>
    /// <param name="p"></param>
    public void SetParameters(ParameterList p) {      
      ParameterList current = GetParameters();
      
      // Copies values by position; p must use the same priority order and have no more entries
      // than the model has parameters.
      for (int i = 0; i < p.Count; i++) 
        current[i].Value = p[i].Value;
    }

    /// <summary>
    /// Gets all model parameter names as an array.
    /// </summary>
    /// <returns></returns>
    public IList<string> GetParameterNames() {
      List<string> list = new List<string>();
      foreach (FieldInfo field in parameterInfoList) {
        OptimizationParameter p = field.GetValue(this) as OptimizationParameter;
        if (p != null)
          list.Add(field.Name);
      }

      return list.ToArray();
    }

    /// <summary>
    /// Gets all model parameters.
    /// </summary>
    /// <returns></returns>
    public ParameterList GetParameters() {
      // Cached until SetParameter replaces a field object; the list holds the field objects
      // themselves, so changing their values updates the model.
      if (currentParams == null) {
        List<OptimizationParameter> list = new List<OptimizationParameter>();
        foreach (FieldInfo field in parameterInfoList) {
          OptimizationParameter p = field.GetValue(this) as OptimizationParameter;
          if (p != null)
            list.Add(p);
        }

        currentParams = new ParameterList(list);
      }

      return currentParams;
    }

    /// <summary>
    /// Converts this model to string value representation.
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      Object[] att = GetType().GetCustomAttributes(typeof(ModelAttribute), true);
      if (att.Length > 0) return ((ModelAttribute)att[0]).Name;
      else
        return base.ToString();
    }

    /// <summary>
    /// Simulates with current model parameters.
    /// </summary>
    /// <returns></returns>
    /// <remarks>This method should call models simulation method with current model conditions.</remarks>
    public abstract ISeries Simulate();    
  }

  /// <summary>
  /// An abstract model with single input function. AIF for compartment models and CA / CTH for receptor models.
  /// </summary>
  public abstract class SingleInputModel : BaseModel {
    private ITimeSeries halfDeltaTimes;
    private ITimeDataSeries integratedInput = null;
    private ITimeDataSeries interpolatedInput = null;

    private ITimeDataSeries originalIntegratedInput = null;
    protected abstract ITimeDataSeries InputFunction { get; }

    protected ITimeSeries HalfDeltaTimes {
      get {
        // Rebuilt when the sample count changes, so reuse is keyed only on length.
        if (halfDeltaTimes == null || halfDeltaTimes.Length != CurrentSimulation.Length)
          halfDeltaTimes = ModelUtils.HalfTimeDifs(CurrentSimulation as ITimeSeries);

        return halfDeltaTimes;
      }
    }

    protected ITimeDataSeries IntegratedInput {
      get {
        // The integral of the input is cached across SetSimulation calls and cleared only by Init.
        if (originalIntegratedInput == null)
          originalIntegratedInput = ModelUtils.CalcRefIntegral(InputFunction, SimulationUnit);

        if (integratedInput == null)
          integratedInput = ModelUtils.Interpolate(originalIntegratedInput, CurrentSimulation as ITimeSeries);        

        return integratedInput;
      }
    }

    protected ITimeDataSeries InterpolatedInput {
      get {
        if (interpolatedInput == null)          
          interpolatedInput = ModelUtils.Interpolate(InputFunction, CurrentSimulation as ITimeSeries, SimulationUnit);

        return interpolatedInput;
      }
    }

    /// <summary>
    /// Number of simulation samples.
    /// </summary>
    public int Samples {
      get { return CurrentSimulation.Length; }
    }

    /// <summary>
    /// Sets new simulation conditions, i.e. time series where time is the offset and reference concentration is the value.
    /// </summary>
    /// <param name="s"></param>
    public override void SetSimulation(ISeries s) {
      // Interpolated and integrated input depend on the sample times, so they are dropped whenever
      // the simulation changes.
      base.SetSimulation(s);
      halfDeltaTimes = null;
      integratedInput = null;
      interpolatedInput = null;
    }

    /// <summary>
    /// Initializes the model conditions to last input conditions. Clears data that has been currently kept in memory.
    /// </summary>
    override public void Init() {      
      // Cleared first, so a new Ca is integrated again; the input's own time points become the
      // simulation grid.
      originalIntegratedInput = null;
      SetSimulation((ISeries)InputFunction.Times, InputFunction.Values.Unit);
      base.Init();
    }
  }

  /// <summary>
  /// Abstract model implementing SingleInputModel for compartment models where the input is the concentration of reference substance in plasma (aka arterial input function, AIF).
  /// </summary>
  public abstract class SingleInputCompartmentModel : SingleInputModel {
    /// <summary>
    /// Use plasma concentration as reference.
    /// </summary>
    [DataInitialization(Name = "CA")]
    public ITimeDataSeries Ca;

    /// <summary>
    /// Concentration of reference substance as a function of time.
    /// </summary>
    protected override ITimeDataSeries InputFunction {
      get { return Ca; }
    }
  }
  
  /// <summary>
  /// A model implementing common 2TK4 compartment model from [Tofts et al.].
  /// </summary>
  /// <remarks>Tofts, Quantitative MRI of the Brain, 2003</remarks>
  public class CM2TK4 : SingleInputCompartmentModel {
    /// <summary>
    /// Fast exchanging tissue concentration.
    /// </summary>
    [DataOutput(Name = "C1")]
    public ITimeDataSeries C1 = null;

    /// <summary>
    /// Slow exchanging tissue concentration.
    /// </summary>
    [DataOutput(Name = "C2")]
    public ITimeDataSeries C2 = null;

    /// <summary>
    /// Sets model simulation unit and resets modeling variables.
    /// </summary>
    /// <param name="s"></param>
    public override void SetSimulation(ISeries s) {
      base.SetSimulation(s);      
      // C1 and C2 are reallocated on every SetSimulation, so references kept from earlier runs go
      // stale.
      C1 = new TimeDataSeries(new DataSeries(s.Length, SimulationUnit), CurrentSimulation as ITimeSeries);
      C2 = new TimeDataSeries(new DataSeries(s.Length, SimulationUnit), CurrentSimulation as ITimeSeries);
    }

    /// <summary>
    /// Runs 2TK4 model CA -> C1 + C2, where Ctis = C1 + C2.
    /// </summary>
    /// <returns></returns>
    public override ISeries Simulate() {      
      double[] force_c1 = C1.Values.GetValues(),
               force_c2 = C2.Values.GetValues(),
               Ctis = Result.Values.GetValues(),
               halfDeltaTimes = HalfDeltaTimes.GetValues(),
               integratedCa = IntegratedInput.Values.GetValues();

      double c1Integral = 0,
             c2Integral = 0,
             lastC1 = 0,
             lastC2 = 0;

      // The sum K2 + K3 is the total outflow rate from C1 and is computed once for all samples.
      double p = K2 + K3;

      // Implicit trapezoid scheme: running integrals of C1 and C2 are carried between samples, and
      // each sample solves a 2-by-2 linear system exactly.
      for (int i = 0; i < Samples; i++) {
        double tav = halfDeltaTimes[i];
        double intINP = integratedCa[i];

        double c1IntegralPart = c1Integral + tav * lastC1;
        double c2IntegralPart = c2Integral + tav * lastC2;
        double c2Divisor = 1 + K4 * tav;
        // Numerator of the solution for C1 built from the integrated input and earlier integrals,
        // over the system's determinant.
        double c1Numerator = K1 * intINP * c2Divisor + (K3 * K4 * tav - p * c2Divisor) * c1IntegralPart + K4 * c2IntegralPart;
        double determinant = c2Divisor * (1 + tav * p) - K3 * K4 * (tav * tav);        
        force_c1[i] = c1Numerator / determinant;

        double newC1Integral = c1IntegralPart + tav * force_c1[i];
        double c2Numerator = K3 * newC1Integral - K4 * c2IntegralPart;
        // C2 follows from the new C1 integral, divided by 1 + K4·tav.
        force_c2[i] = c2Numerator / c2Divisor;

        double newC2Integral = c2IntegralPart + tav * force_c2[i];

        lastC1 = force_c1[i];
        c1Integral = newC1Integral;
        lastC2 = force_c2[i];
        c2Integral = newC2Integral;
        // Total tissue curve is written directly into Result's backing values.
        Ctis[i] = force_c1[i] + force_c2[i];        
      }

      return Result.Values;
    }

    /// <summary>
    /// Transport from plasma to tissue.
    /// </summary>
    [Parameter(Name = "K1", DefaultValue = true)]
    public readonly OptimizationParameter K1 = new OptimizationParameter(0.5, DataUnit.MillilitresPerMillilitreMinutes, 0, 10);
    /// <summary>
    /// Backward exchange from fast tissue to plasma.
    /// </summary>
    [Parameter(Name = "K2", DefaultValue = true)]
    public readonly OptimizationParameter K2 = new OptimizationParameter(0.5, DataUnit.OnePerMinute, 0, 3);
    /// <summary>
    /// Transport from fast tissue to slow tissue.
    /// </summary>
    [Parameter(Name = "K3", DefaultValue = true)]
    public readonly OptimizationParameter K3 = new OptimizationParameter(0.5, DataUnit.OnePerMinute, 0, 3);
    /// <summary>
    /// Backward transport from slow tissue to fast tissue.
    /// </summary>
    [Parameter(Name = "K4", DefaultValue = true)]
    public readonly OptimizationParameter K4 = new OptimizationParameter(0.5, DataUnit.OnePerMinute, 0, 3);
  }
}
