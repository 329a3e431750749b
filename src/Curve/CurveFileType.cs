/*
 * Numbers curve file formats 0 to 7, with an unknown code at each end.
 */
namespace ValleVik.Curve {

    public enum CurveFileType : int {
        Unknown_DFT = 0,
        Regional_DFT = 1,
        Plasma_DFT = 2,
        IF = 3,
        CPT = 4,
        XML = 5,
        IDWC = 6,
        UnknownFileType = 7,
    }
}
