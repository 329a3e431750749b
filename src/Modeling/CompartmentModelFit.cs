/*
 * Fit process whose model is a single-input compartment model held in the inner CustomFit.
 */
namespace ValleVik.Modeling
{
    [FitProcess(Name = "Compartment", Description = "General fit process for compartment models", Category = "Custom")]
    public class CompartmentModelFit:SimpleFit 
    {
        [ValueInitialization(Name = "Compartment model", Description = "Compartment model with a single input curve", DefaultValue = true)]
        public SingleInputModel CompartmentModel { get { return simpleFit.Model as SingleInputModel; } set { simpleFit.Model = value; } }

        public override void Init()
        {
            // Writes the getter's result back, so a Model that isn't a SingleInputModel becomes
            // null before base.Init runs.
            simpleFit.Model = CompartmentModel;
            base.Init();
        }
    }
}
