/*
 * Solves the shape and tensions of a cable hung between two supports. The inputs are span S,
 * elevation difference h, weight per foot w, and either horizontal tension H or sag D. Each
 * quantity is a public field that starts as NaN, meaning unknown, and a long-named property
 * aliases each one. Most Compute methods check their inputs for NaN, throw when one is unset, and
 * write one output. Calls therefore need an order: ComputeD (from H) or ComputeH (from D), then
 * ComputeXl and ComputeXr, then ComputeL, ComputeDl and ComputeDr, then ComputeTl and ComputeTr,
 * with ComputeTav last.
 */
namespace SagTension {
    public class Catenary {
        private const double cWindAreaConstant = 24.0;
        private const double cIceConstant = .75;

        public double SagInFeet { get { return D; } set { D = value; } }
        public double ElevationDifferenceInFeet { get { return h; } set { h = value; } }
        public double HorizontalSpanDistanceInFeet { get { return S; } set { S = value; } }
        public double HorizontalTensionLbs { get { return H; } set { H = value; } }
        public double WeightPlusIcePlusWindLbsPerFoot { get { return w; } set { w = value; } }
        public double HorizDistLeftToMinimaFeet { get { return Xl; } set { Xl = value; } }
        public double HorizDistRightToMinimaFeet { get { return Xr; } set { Xr = value; } }
        public double TotalCableLengthFeet { get { return L; } set { L = value; } }
        public double DropLeftToMinimaFeet { get { return Dl; } set { Dl = value; } }
        public double DropRightToMinimaFeet { get { return Dr; } set { Dr = value; } }
        public double TensionInCableAtLeftSupportLbs { get { return Tl; } set { Tl = value; } }
        public double TensionInCableAtRightSupportLbs { get { return Tr; } set { Tr = value; } }
        public double TensionInCableAverageLbs { get { return Tav; } set { Tav = value; } }

        public double D = double.NaN;
        public double h = double.NaN;
        public double S = double.NaN;
        public double H = double.NaN;
        public double w = double.NaN;
        public double Xl = double.NaN;
        public double Xr = double.NaN;
        public double L = double.NaN;
        public double Dl = double.NaN;
        public double Dr = double.NaN;
        public double Tl = double.NaN;
        public double Tr = double.NaN;
        public double Tav = double.NaN;

        public Catenary(Catenary pOther) {
            Copy(pOther);
        }

        public Catenary() {
        }

        /// <summary>
        /// Copies all thirteen values field by field; Clone and the copy constructor both use this
        /// method.
        /// </summary>
        public void Copy(Catenary pOther) {
            this.D = pOther.D;
            this.h = pOther.h;
            this.S = pOther.S;
            this.H = pOther.H;
            this.w = pOther.w;
            this.Xl = pOther.Xl;
            this.Xr = pOther.Xr;
            this.L = pOther.L;
            this.Dl = pOther.Dl;
            this.Dr = pOther.Dr;
            this.Tl = pOther.Tl;
            this.Tr = pOther.Tr;
            this.Tav = pOther.Tav;
        }

        public Catenary Clone() {
            var clone = new Catenary();
            clone.Copy(this);
            return clone;
        }

        /// <summary>
        /// Recomputes D from the average tension using the catenary constant c = Tav / w, as D =
        /// c(cosh(S / 2c) − 1). ComputeTav runs first, so D, w, Tl and Tr must already be set, and
        /// the old D feeds into Tav before it is replaced. For example, Tav 1000, w 1 and S 100
        /// give c = 1000 and D of about 1.25.
        /// </summary>
        public void ComputeSagBasedOnCableLength() {
            ComputeTav();
            var c = Tav / w;
            D = c * (System.Math.Cosh(S / (2 * c)) - 1);
        }

        /// <summary>
        /// Computes the sag over the chord sqrt(S² + h²) as D = H(cosh(w·chord / 2H) − 1) / w. For
        /// example, H 1000, w 1, S 100 and h 0 give cosh(0.05) − 1 ≈ 0.00125, so D ≈ 1.25.
        /// </summary>
        public void ComputeD() {
            if (double.IsNaN(H)) {
                throw new System.Exception("Value of Catenary.H is not set.");
            }
            // A non-positive H is replaced by 0.01 in the field itself, which avoids division by
            // zero; this runs after the NaN check because NaN <= 0 is false.
            if (H <= 0) {
                H = .01;
            }
            if (double.IsNaN(w)) {
                throw new System.Exception("Value of Catenary.w is not set.");
            }
            if (double.IsNaN(S)) {
                throw new System.Exception("Value of Catenary.S is not set.");
            }
            if (double.IsNaN(h)) {
                throw new System.Exception("Value of Catenary.h is not set.");
            }
            D = H * (System.Math.Cosh(w * System.Math.Sqrt((System.Math.Pow(S, 2)) + (System.Math.Pow(h, 2))) / (2 * H)) - 1) / w;
            if (double.IsNaN(D)) {
                throw new System.Exception("Value of Catenary.D was not solved.");
            }
    }

        /// <summary>
        /// Estimates H from the sag. L is first set to the length of a sampled curve over the chord
        /// sqrt(S² + h²) with a midspan drop of D, and then H = w(L² − 4D²) / 8D. Both L and H are
        /// stored.
        /// </summary>
        public double EstimatedHorizontalTension() {
            if (double.IsNaN(w)) {
                throw new System.Exception("Value of Catenary.w is not set.");
            }
            if (double.IsNaN(S)) {
                throw new System.Exception("Value of Catenary.S is not set.");
            }
            if (double.IsNaN(D)) {
                throw new System.Exception("Value of Catenary.D is not set.");
            }
            L = EstimatedCatenaryLength(System.Math.Sqrt((System.Math.Pow(S, 2)) + (System.Math.Pow(h, 2))), D);
            H = (w / (8 * D)) * ((System.Math.Pow(L, 2)) - 4 * (System.Math.Pow(D, 2)));
            return H;
        }

        /// <summary>
        /// Walks 32 equal steps, or 33 points, across the span. It samples a cosh curve on [−π, π],
        /// scaled so the ends sit at 0 and the middle at −pMidspanDeflection, and sums the straight
        /// segment lengths. With zero deflection the sum equals the span, and a non-positive span
        /// is returned unchanged.
        /// </summary>
        private double EstimatedCatenaryLength(double cSpanLength, double pMidspanDeflection) {
            var estimatedCatenaryLength = 0.0;
            if (cSpanLength <= 0) {
                return cSpanLength;
            }
            var spanHeight = System.Math.Cosh(System.Math.PI) - System.Math.Cosh(0);
            var baseHeight = System.Math.Cosh(0);
            var segments = 32;
            var i = 0;
            double lastY = 0;
            double lastX = 0;
            // The 0.001 allowance keeps the last point at +span/2 despite rounding in the repeated
            // additions.
            for (double x = -cSpanLength / 2; x <= cSpanLength / 2 + .001; x += cSpanLength / segments) {
                var dx = x * System.Math.PI / (cSpanLength / 2);
                var dy = System.Math.Cosh(dx);
                var yCoord = 1 - ((dy - baseHeight) / spanHeight);
                var y = yCoord * pMidspanDeflection;
                var elevation = -y;
                if (i > 0) {
                    estimatedCatenaryLength += System.Math.Sqrt((System.Math.Pow((lastX - x), 2)) + (System.Math.Pow((lastY - elevation), 2)));
                }
                lastY = elevation;
                lastX = x;
                i += 1;
            }
            return estimatedCatenaryLength;
        }

        /// <summary>
        /// Finds the H that reproduces the current D by stepping H and recomputing D. It starts
        /// from EstimatedHorizontalTension with a step of 100. Each time D crosses the target in
        /// the current direction, the step is reversed and divided by ten: 100, −10, 1, −0.1. The
        /// loop stops at the crossing reached with the −0.1 step, so D ends at or above the target.
        /// It throws after 1000 iterations.
        /// </summary>
        public void ComputeH() {
            var h1 = EstimatedHorizontalTension();
            // ComputeD overwrites D on every pass, so the original sag is kept here as the target.
            var dTarget = D;
            H = h1;
            var h2 = 100.0;
            var iLimit = 1000;
            while (true) {
                iLimit -= 1;
                if (iLimit < 0) {
                    throw new System.Exception("Failed to converge");
                }
                ComputeD();
                if (h2 > 0) {
                    if (D <= dTarget) {
                        if (System.Math.Abs(h2) < 1) {
                            break;
                        }
                        h2 = -h2 / 10;
                    }
                } else {
                    if (D >= dTarget) {
                        if (System.Math.Abs(h2) < 1) {
                            break;
                        }
                        h2 = -h2 / 10;
                    }
                }
                H += h2;
            }
        }

        /// <summary>
        /// Horizontal distance from the left support to the lowest point, Xl = S/2 · (1 + h / 4D).
        /// For example, S 100, h 10 and D 5 give 75, ComputeXr gives 25, and the two add up to S. D
        /// of 0 with h of 0 gives 0/0, which is NaN, and the method throws.
        /// </summary>
        public void ComputeXl() {
            if (double.IsNaN(D)) {
                throw new System.Exception("Value of Catenary.D is not set.");
            }
            if (double.IsNaN(S)) {
                throw new System.Exception("Value of Catenary.S is not set.");
            }
            if (double.IsNaN(h)) {
                throw new System.Exception("Value of Catenary.h is not set.");
            }
            Xl = .5 * (1 + h / (4 * D)) * S;
            if (double.IsNaN(Xl)) {
                throw new System.Exception("Value of Catenary.Xl was not solved.");
            }
        }
        
        /// <summary>
        /// Same as ComputeXl with the sign of h / 4D flipped.
        /// </summary>
        public void ComputeXr() {
            if (double.IsNaN(D)) {
                throw new System.Exception("Value of Catenary.D is not set.");
            }
            if (double.IsNaN(S)) {
                throw new System.Exception("Value of Catenary.S is not set.");
            }
            if (double.IsNaN(h)) {
                throw new System.Exception("Value of Catenary.h is not set.");
            }
            Xr = .5 * (1 - h / (4 * D)) * S;
            if (double.IsNaN(Xr)) {
                throw new System.Exception("Value of Catenary.Xr was not solved.");
            }
        }

        /// <summary>
        /// Approximates the total cable length as L = S + (Xl³ + Xr³)w² / 6H². For example, S 100,
        /// Xl = Xr = 50, w 1 and H 1000 give about 100.04.
        /// </summary>
        public void ComputeL() {
        if (double.IsNaN(D)) {
                throw new System.Exception("Value of Catenary.D is not set.");
            }
            if (double.IsNaN(S)) {
                throw new System.Exception("Value of Catenary.S is not set.");
            }
            if (double.IsNaN(h)) {
                throw new System.Exception("Value of Catenary.h is not set.");
            }
            if (double.IsNaN(H)) {
                throw new System.Exception("Value of Catenary.H is not set.");
            }
            if (double.IsNaN(Xl)) {
                throw new System.Exception("Value of Catenary.Xl is not set.");
            }
            if (double.IsNaN(Xr)) {
                throw new System.Exception("Value of Catenary.Xr is not set.");
            }
            L = S + ((System.Math.Pow(Xl, 3)) + (System.Math.Pow(Xr, 3))) * (System.Math.Pow(w, 2)) / (6 * (System.Math.Pow(H, 2)));
        }

        /// <summary>
        /// Drop from the left support to the lowest point, Dl = w·Xl² / 2H. With Xl 50, w 1 and H
        /// 1000 this is 1.25, which matches D for a level span.
        /// </summary>
        public void ComputeDl() {
            if (double.IsNaN(H)) {
                throw new System.Exception("Value of Catenary.H is not set.");
            }
            if (double.IsNaN(Xl)) {
                throw new System.Exception("Value of Catenary.Xl is not set.");
            }
            if (double.IsNaN(w)) {
                throw new System.Exception("Value of Catenary.w is not set.");
            }
            Dl = w * System.Math.Pow(Xl, 2) / (2 * H);
        }
        
        public void ComputeDr() {
            if (double.IsNaN(H)) {
                throw new System.Exception("Value of Catenary.H is not set.");
            }
            if (double.IsNaN(Xr)) {
                throw new System.Exception("Value of Catenary.Xr is not set.");
            }
            if (double.IsNaN(w)) {
                throw new System.Exception("Value of Catenary.w is not set.");
            }
            Dr = w * System.Math.Pow(Xr, 2) / (2 * H);
        }

        /// <summary>
        /// Support tension is the horizontal tension plus the weight of the drop, Tl = H + Dl·w;
        /// for example, 1000 + 1.25 = 1001.25.
        /// </summary>
        public void ComputeTl() {
            if (double.IsNaN(H)) {
                throw new System.Exception("Value of Catenary.H is not set.");
            }
            if (double.IsNaN(Dl)) {
                throw new System.Exception("Value of Catenary.Dl is not set.");
            }
            if (double.IsNaN(w)) {
                throw new System.Exception("Value of Catenary.w is not set.");
            }
            Tl = H + Dl * w;
        }
        
        public void ComputeTr() {
            if (double.IsNaN(H)) {
                throw new System.Exception("Value of Catenary.H is not set.");
            }
            if (double.IsNaN(Dr)) {
                throw new System.Exception("Value of Catenary.Dr is not set.");
            }
            if (double.IsNaN(w)) {
                throw new System.Exception("Value of Catenary.w is not set.");
            }
            Tr = H + Dr * w;
        }

        /// <summary>
        /// Average of the two support tensions minus half of D·w. For example, Tl = Tr = 1001.25, D
        /// 1.25 and w 1 give 1000.625.
        /// </summary>
        public void ComputeTav() {
            if (double.IsNaN(D)) {
                throw new System.Exception("Value of Catenary.D is not set.");
            }
            if (double.IsNaN(w)) {
                throw new System.Exception("Value of Catenary.w is not set.");
            }
            if (double.IsNaN(Tl)) {
                throw new System.Exception("Value of Catenary.Tl is not set.");
            }
            if (double.IsNaN(Tr)) {
                throw new System.Exception("Value of Catenary.Tr is not set.");
            }
            Tav = (.5) * (Tl + Tr) - .5 * D * w;
        }
    }
}
