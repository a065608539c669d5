using System;
using System.Collections.Generic;
using System.Windows;

namespace BrimerelValvovia.CommonCore.WpfMOLFileIO
{
    /// <summary>
    /// Build up a set of shapes and text for drawing a structure from a .MOL file description.
    /// </summary>
    public class StructureConverter
    {
        /// <summary>
        /// Set on each ConvertStructure call and read by the drawing helpers, so one converter
        /// instance must not convert two structures at once.
        /// </summary>
        private MoleculeStructureBuilder _structureBuilder;

        /// <summary>
        /// How close can points be getting considered the same. Points are in units of angstroms.
        /// </summary>
        private const double Tolerance = 0.01d;

        /// <summary>
        /// Initializes a new instance of the <see cref="StructureConverter"/> class.
        /// </summary>
        public StructureConverter()
        {
            // Default when the converter is built directly; StructureGeometry overrides this with
            // its own default of 25.
            ScaleFactor = 28.0f;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show hydrogen.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show hydrogen]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowHydrogen { get; set; }

        /// <summary>
        /// Gets or sets the scale factor.
        /// </summary>
        /// <value>
        /// The scale factor. In general pixels per Angstrom.
        /// </value>
        public float ScaleFactor { get; set; }

        /// <summary>
        /// Main entry point converting between .MOL file and String Bond Line format
        /// </summary>
        /// <param name="structData">The molecule structure builder containing data to be converted.</param>
        /// <param name="charSizeEstimate">The size estimate subbing for font width and height to determine the size of an atom.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        public StructureShape ConvertStructure(MoleculeStructureBuilder structData, Size charSizeEstimate)
        {
            if (structData == null)
            {
                throw new ArgumentNullException("structData");
            }

            // Border is cleared before the bounds are found and scaled, so the output starts at
            // the molecule's top-left corner with no padding.
            structData.Border = 0;
            _structureBuilder = structData;

            // First find the bounds of the molecule
            StructPlotRectangle bounds = structData.FindMoleculeBounds();
            // Only Right and Bottom are rescaled, keeping the origin fixed; for example, a width
            // of 5 angstroms at scale 28 gives Right = Left + 140.
            bounds.Right = bounds.Left + (bounds.Width * ScaleFactor);
            bounds.Bottom = bounds.Top + (bounds.Height * ScaleFactor);

            // transform to .svg (not .MOL file) coordinates and scale (while keeping aspect ratio)
            structData.ProcessData(bounds);

            // Bonds are drawn before labels, but the order that matters is in StructureGeometry,
            // which draws all text first so that bond lines can be clipped against it.
            StructureShape fShape = new StructureShape();

            // draw the bond lines
            DrawBonds(fShape, charSizeEstimate.Width);

            // draw the isotopes
            DrawIsotopeNames(fShape);

            return fShape;
        }

        /// <summary>
        /// Create lines for a notional parallel bond
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="x1">The x1.</param>
        /// <param name="y1">The y1.</param>
        /// <param name="x2">The x2.</param>
        /// <param name="y2">The y2.</param>
        /// <param name="lambda">The lambda.</param>
        private static void AddLine(StructureShape shape, float x1, float y1, float x2, float y2, float lambda)
        {
            // (y1 - y2, x2 - x1) is the bond direction turned through 90 degrees, so lambda times
            // the bond length is the sideways shift; lambda 0 gives the bond itself.
            float dy = lambda * (y1 - y2);
            float dx = lambda * (x2 - x1);
            float dX1 = dy + x1;
            float dY1 = dx + y1;
            float dX2 = dy + x2;
            float dY2 = dx + y2;

            Point p1 = new Point(dX1, dY1);
            Point p2 = new Point(dX2, dY2);

            shape.AddBondLine(p1, p2);
        }

        /// <summary>
        /// Create lines for a notional parallel bond, but shorten it to 75%
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="x1">The x1.</param>
        /// <param name="y1">The y1.</param>
        /// <param name="x2">The x2.</param>
        /// <param name="y2">The y2.</param>
        /// <param name="lambda">The lambda.</param>
        private static void AddShortLine(StructureShape shape, float x1, float y1, float x2, float y2, float lambda)
        {
            float dy = lambda * (y1 - y2);
            float dx = lambda * (x2 - x1);
            float dX1 = dy + x1;
            float dY1 = dx + y1;
            float dX2 = dy + x2;
            float dY2 = dx + y2;
            // An eighth is trimmed from each end, so the drawn line covers the middle 75% of the
            // shifted bond.
            double dXstep = (dX2 - dX1) / 8;
            double dX1s = dX2 - dXstep;
            double dX2s = dX1 + dXstep;
            double dYstep = (dY2 - dY1) / 8;
            double dY1s = dY2 - dYstep;
            double dY2s = dY1 + dYstep;
            // The endpoints are swapped relative to AddLine, so this line runs from the second
            // atom's end towards the first.
            shape.AddBondLine(new Point(dX2s, dY2s), new Point(dX1s, dY1s));
        }

        /// <summary>
        /// Draws the isotope names.
        /// </summary>
        /// <param name="shape">The shape.</param>
        private void DrawIsotopeNames(StructureShape shape)
        {
            foreach (MoleculePoint mp in _structureBuilder.ScaledData())
            {
                string userSymbol = mp.Isotope;
                string hydrogen = string.Empty;
                string hydrogenPostfix = string.Empty;
                if (ShowHydrogen)
                {
                    hydrogen = mp.GetHydrogen(out hydrogenPostfix);
                }

                // Carbon is the only element whose symbol can be hidden; every other element
                // always gets a label.
                if (userSymbol == "C")
                {
                    // With hydrogens hidden, or none to show, plain carbon draws nothing; a
                    // charged carbon still gets an empty symbol so its charge is drawn.
                    if (hydrogen == string.Empty)
                    {
                        // don't display plain old carbon atoms, but handle those with charges
                        if (mp.Charge != 0)
                        {
                            shape.AddElementText(string.Empty, string.Empty, string.Empty, mp);
                        }
                        continue;
                    }
                    // A carbon radical with hydrogens shows only the hydrogen text. Without a
                    // radical, the code falls through and the "C" symbol is drawn with its
                    // hydrogens.
                    if (mp.Radical > 0)
                    {
                        shape.AddElementText(string.Empty, hydrogen, hydrogenPostfix, mp);
                        continue;
                    }
                }

                shape.AddElementText(userSymbol, hydrogen, hydrogenPostfix, mp);
            }
        }

        /// <summary>
        /// Draws the bonds.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="bondSeparation">The bond separation.</param>
        private void DrawBonds(StructureShape shape, double bondSeparation)
        {
            // The do/while reads the first bond before calling MoveNext, so the builder must hold
            // at least one bond.
            _structureBuilder.MoveFirst();

            List<Bond> allBonds = new List<Bond>(10);
            do
            {
                allBonds.Add(new Bond
                    {
                        First = _structureBuilder.FirstPoint,
                        Second = _structureBuilder.SecondPoint,
                        BondType = _structureBuilder.BondType,
                        BondStereo = _structureBuilder.BondStereo
                    });
            } while (_structureBuilder.MoveNext());

            // All bonds are collected first because FindRing searches the whole bond list for each
            // bond it draws.
            foreach (Bond bond in allBonds)
            {
                DrawABond(shape, bondSeparation, bond, allBonds);
            }
        }

        /// <summary>
        /// Draws a bond line
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="bondSeparation">The bond separation.</param>
        /// <param name="bond">The bond to draw</param>
        /// <param name="allBonds">A collection of all connected bonds for use in searching for related bonds</param>
        private void DrawABond(StructureShape shape, double bondSeparation, Bond bond, List<Bond> allBonds)
        {
            float x1 = bond.First.XPos;
            float y1 = bond.First.YPos;
            float x2 = bond.Second.XPos;
            float y2 = bond.Second.YPos;

            BondType bondType = bond.BondType;

            // JoiningBonds counts other bonds at each atom, and a double bond is only offset into
            // a ring when both ends have such connections.
            bool hasConnectionFirst = bond.First.JoiningBonds != 0;
            bool hasConnectionSecond = bond.Second.JoiningBonds != 0;

            // first find right parts of rings, so we can offset bonds
            RingAndScore rs = FindRing(bond, allBonds);
            bool isRing = rs != null;

            // draw the central line or the stereo wedge for the bond types that have one
            switch (bondType)
            {
                case BondType.Quad:
                case BondType.Penta:
                case BondType.Hexa:
                case BondType.Single:
                case BondType.Triple:
                    switch (bond.BondStereo)
                    {
                        case BondStereo.Up:
                        case BondStereo.Down:
                            {
                                // shortest distance between the bonds
                                float bondLengthSquared = (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1);
                                if (bondLengthSquared > 0d)
                                {
                                    // Compute the distance to imagine a parallel line, shorter than the real bond
                                    bondLengthSquared = (float)(1.8 / Math.Sqrt(bondLengthSquared));
                                }

                                float dy = bondLengthSquared * (y1 - y2);
                                float dx = bondLengthSquared * (x2 - x1);
                                float sx1 = dy + x2;
                                float sy1 = dx + y2;
                                float sx2 = -dy + x2;
                                float sy2 = -dx + y2;

                                switch (bond.BondStereo)
                                {
                                    case BondStereo.Up:
                                        // The wedge narrows from the second atom towards the
                                        // first, and is cut short when the second atom has other
                                        // bonds, so its wide end does not run into them.
                                        if (bond.Second.JoiningBonds > 1)
                                        {
                                            // multiple atoms connected to the end of this bond are likely to make it look wrong for this to stick out as far as the full triangle, so shorten it
                                            float ex1 = sx1 - x1;
                                            float ey1 = sy1 - y1;
                                            float ex2 = sx2 - x1;
                                            float ey2 = sy2 - y1;
                                            double scale = 0.95d;
                                            if (bond.Second.Isotope != "C")
                                            {
                                                // Non-carbon atoms at the wide end have a label
                                                // there, so the wedge is cut back further, to 65%
                                                // instead of 95%.
                                                scale = 0.65;
                                            }
                                            shape.AddBondTriangle(new Point(x1, y1), new Point(x1 + ex1 * scale, y1 + ey1 * scale), new Point(x1 + ex2 * scale, y1 + ey2 * scale));
                                        }
                                        else
                                        {
                                            shape.AddBondTriangle(new Point(x1, y1), new Point(sx2, sy2), new Point(sx1, sy1));
                                        }

                                        break;

                                    case BondStereo.Down:
                                        // A hashed wedge with 6 intervals gives 5 cross stripes,
                                        // at 1/6 to 5/6 of the way from the narrow end to the wide
                                        // end.
                                        DrawStripes(shape, sx1, x1, sy1, y1, sx2, sy2, 6);
                                        break;
                                }

                                break;
                            }

                        default:
                            shape.AddBondLine(new Point(x1, y1), new Point(x2, y2));
                            break;
                    }
                    break;
            }

            if (bondType == BondType.Double || bondType == BondType.Triple)
            {
                bool isClockwise = false;
                bool makeClockwise = false;
                double separation;
                if (bondType == BondType.Double)
                {
                    // The spacing comes from the character size estimate: 1/12 for double bonds,
                    // 1/6 for triple bonds. Minimums follow for bonds that are diagonal,
                    // horizontal or vertical.
                    separation = bondSeparation / 12d;
                    if (isRing)
                    {
                        if (hasConnectionFirst)
                        {
                            if (hasConnectionSecond)
                            {
                                // Only when both ends of the bond connect onward within the chosen
                                // ring is the second line drawn inside the ring. Otherwise both
                                // lines are offset symmetrically about the centre.
                                if (FindConnection(rs.Bonds, bond, bond.First) != null)
                                {
                                    if (FindConnection(rs.Bonds, bond, bond.Second) != null)
                                    {
                                        // has connection from first point to second point
                                        makeClockwise = true;
                                        isClockwise = rs.IsClockwise();
                                    }
                                }
                            }
                        }
                    }
                    if (x1 != x2)
                    {
                        if (y1 != y2)
                        {
                            // Diagonal bonds get a larger minimum, 2 for double bonds and 4 for
                            // triple bonds, than horizontal or vertical bonds, which get 1 and 2.
                            if (separation < 2)
                            {
                                separation = 2;
                            }
                        }
                        else
                        {
                            //the bond has no y value, so force enough separation
                            if (separation < 1)
                            {
                                separation = 1;
                            }
                        }
                    }
                    else
                    {
                        //the bond has no x value, so force enough separation
                        if (separation < 1)
                        {
                            separation = 1;
                        }
                    }
                }
                else
                {
                    separation = bondSeparation / 6d;
                    if (x1 != x2)
                    {
                        if (y1 != y2)
                        {
                            if (separation < 4)
                            {
                                separation = 4;
                            }
                        }
                        else
                        {
                            //the bond has no y value, so force enough separation
                            if (separation < 2)
                            {
                                separation = 2;
                            }
                        }
                    }
                    else
                    {
                        //the bond has no x value, so force enough separation
                        if (separation < 2)
                        {
                            separation = 2;
                        }
                    }
                }

                //find the shortest distance between the bonds
                float sd1 = (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1);
                // A zero-length bond draws no offset lines at all.
                if (sd1 > 0d)
                {
                    //but imagine a parallel line somewhat shorter and use its distance for the computation
                    sd1 = (float)(separation / Math.Sqrt(sd1));
                    if (makeClockwise) //handle this separately as it forces some bonds that normally move apart to offset inward to the center
                    {
                        // Lambda 0 draws the bond itself. The inner ring line sits twice the
                        // spacing away, trimmed to 75%, on the side chosen by the ring's
                        // orientation.
                        AddLine(shape, x1, y1, x2, y2, 0f);
                        if (isClockwise)
                        {
                            AddShortLine(shape, x1, y1, x2, y2, sd1 * 2);
                        }
                        else
                        {
                            AddShortLine(shape, x1, y1, x2, y2, -sd1 * 2);
                        }
                    }
                    else
                    {
                        // For triple bonds these two lines add to the centre line drawn above. For
                        // double bonds they are the only two lines.
                        AddLine(shape, x1, y1, x2, y2, sd1);
                        AddLine(shape, x1, y1, x2, y2, -sd1);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the stripes.
        /// </summary>
        /// <param name="shape">The shape.</param>
        /// <param name="ax2">The ax2.</param>
        /// <param name="x1">The x1.</param>
        /// <param name="ay2">The ay2.</param>
        /// <param name="y1">The y1.</param>
        /// <param name="bx2">The bx2.</param>
        /// <param name="by2">The by2.</param>
        /// <param name="stripes">The stripes.</param>
        private static void DrawStripes(StructureShape shape, float ax2, float x1, float ay2, float y1, float bx2, float by2, int stripes)
        {
            // The stripes run between matching points on the two wedge sides, both measured from
            // the tip at (x1, y1).
            float dax = ax2 - x1;
            float day = ay2 - y1;
            float dbx = bx2 - x1;
            float dby = by2 - y1;

            // Starting at 1 and stopping before `stripes` leaves out the zero-width stripe at the
            // tip and a stripe on the wide edge.
            for (int i = 1; i < stripes; i++)
            {
                float fraction = i / (float)stripes;
                shape.AddBondLine(new Point(x1 + (dax * fraction), y1 + (day * fraction)), new Point(x1 + (dbx * fraction), y1 + (dby * fraction)));
            }
        }

        private class Bond
        {
            public MoleculePoint First { get; set; }

            public MoleculePoint Second { get; set; }

            public BondType BondType { get; set; }

            public BondStereo BondStereo { get; set; }
        }

        private class RingAndScore
        {
            /// <summary>
            /// The score is worked out once here. Bonds is not changed afterwards, so
            /// DoubleBondCount stays valid.
            /// </summary>
            public static RingAndScore Create(List<Bond> bonds, List<MoleculePoint> points)
            {
                RingAndScore rs = new RingAndScore
                    {
                        Bonds = bonds,
                        Points = points
                    };
                rs.FindScore();
                return rs;
            }

            public List<Bond> Bonds { get; private set; }

            private List<MoleculePoint> Points { get; set; }

            public int DoubleBondCount { get; private set; }

            private void FindScore()
            {
                int count = 0;
                foreach (Bond bond in Bonds)
                {
                    if (bond.BondType == BondType.Double)
                    {
                        ++count;
                    }
                }
                DoubleBondCount = count;
            }

            /// <summary>
            /// The ring orientation is read from the point with the largest Y and the point after
            /// it. On a tie the first such point wins, and the index wraps back to 0 after the last
            /// point.
            /// </summary>
            public bool IsClockwise()
            {
                if (Points == null)
                {
                    return false;
                }
                int count = Points.Count;
                if (count < 2)
                {
                    return false;
                }

                float largestY = Points[0].YPos;
                int largestIndex = 0;
                for (int i = 1; i < count; ++i)
                {
                    if (Points[i].YPos > largestY)
                    {
                        largestIndex = i;
                        largestY = Points[i].YPos;
                    }
                }

                int nextIndex = largestIndex + 1;
                if (nextIndex == count)
                {
                    nextIndex = 0;
                }
                // Y grows downward in screen coordinates, so this compares X at the bottom-most
                // point to decide which way the list winds.
                return Points[nextIndex].XPos < Points[largestIndex].XPos;
            }
        }

        /// <summary>
        /// Finds the ring starting at a single segment of a bond.
        /// </summary>
        /// <param name="bond">The bond to start testing ring creation from.</param>
        /// <param name="allBonds">All the bonds, intended to find connections between them.</param>
        /// <returns>The ring found, or null if none found.</returns>
        private RingAndScore FindRing(Bond bond, List<Bond> allBonds)
        {
            // Bonds and Points holds the last end found first bond in the bond tests
            List<Bond> ringFirstBonds = new List<Bond>();
            // This records only the first five-membered ring closing back to bond.First. It is
            // used only when no six-membered ring is found.
            List<MoleculePoint> ringFirstPoints = new List<MoleculePoint>();

            List<RingAndScore> sizedRings = new List<RingAndScore>();
            // The search walks from bond.Second outward. Each step picks the far end of the next
            // bond, using MatchFirst to decide which end is the near one.
            List<Bond> firstSecondConnections = FindConnections(allBonds, bond, bond.Second);
            foreach (Bond firstSecondConnection in firstSecondConnections)
            {
                MoleculePoint firstSecond = firstSecondConnection.First;
                if (MatchFirst(bond.Second, firstSecondConnection))
                {
                    firstSecond = firstSecondConnection.Second;
                }

                List<Bond> secondBonds = FindConnections(allBonds, firstSecondConnection, firstSecond);
                foreach (Bond secondBond in secondBonds)
                {
                    // At each level, bonds already in the path are skipped so the walk does not
                    // double back. Some earlier bonds are not excluded, so the same ring can be
                    // found more than once, and in both directions.
                    if (!ReferenceEquals(secondBond, bond))
                    {
                        MoleculePoint secondSecond = secondBond.First;
                        if (MatchFirst(firstSecond, secondBond))
                        {
                            secondSecond = secondBond.Second;
                        }

                        List<Bond> thirdBonds = FindConnections(allBonds, secondBond, secondSecond);
                        foreach (Bond thirdBond in thirdBonds)
                        {
                            if (!ReferenceEquals(thirdBond, bond) && !ReferenceEquals(thirdBond, firstSecondConnection))
                            {
                                MoleculePoint thirdSecond = thirdBond.First;
                                if (MatchFirst(secondSecond, thirdBond))
                                {
                                    thirdSecond = thirdBond.Second;
                                }

                                List<Bond> fourthBonds = FindConnections(allBonds, thirdBond, thirdSecond);
                                foreach (Bond fourthBond in fourthBonds)
                                {
                                    if (!ReferenceEquals(fourthBond, bond) &&
                                        !ReferenceEquals(fourthBond, firstSecondConnection) &&
                                        !ReferenceEquals(fourthBond, secondBond))
                                    {
                                        MoleculePoint fourthSecond = fourthBond.First;
                                        if (MatchFirst(thirdSecond, fourthBond))
                                        {
                                            fourthSecond = fourthBond.Second;
                                        }

                                        // Only the first five-ring found is kept; later five-rings
                                        // are ignored.
                                        if (ringFirstBonds.Count == 0)
                                        {
                                            if (PointsMatch(bond.First, fourthSecond))
                                            {
                                                // a five size item could still turn into a ring pair
                                                ringFirstBonds.Add(bond);
                                                ringFirstBonds.Add(firstSecondConnection);
                                                ringFirstBonds.Add(secondBond);
                                                ringFirstBonds.Add(thirdBond);
                                                ringFirstBonds.Add(fourthBond);

                                                ringFirstPoints.Add(bond.Second);
                                                ringFirstPoints.Add(firstSecond);
                                                ringFirstPoints.Add(secondSecond);
                                                ringFirstPoints.Add(thirdSecond);
                                                ringFirstPoints.Add(bond.First);
                                            }
                                        }

                                        List<Bond> fifthBonds = FindConnections(allBonds, fourthBond, fourthSecond);
                                        foreach (Bond fifthBond in fifthBonds)
                                        {
                                            if (!ReferenceEquals(fifthBond, bond) &&
                                                !ReferenceEquals(fifthBond, firstSecondConnection) &&
                                                !ReferenceEquals(fifthBond, secondBond) &&
                                                !ReferenceEquals(fifthBond, thirdBond) &&
                                                IsConnected(bond.First, fifthBond))
                                            {
                                                // we have a ring of six
                                                List<Bond> bonds = new List<Bond> { bond, firstSecondConnection, secondBond, thirdBond, fourthBond, fifthBond };
                                                List<MoleculePoint> points = new List<MoleculePoint> { bond.Second, firstSecond, secondSecond, thirdSecond, fourthSecond, bond.First };
                                                sizedRings.Add(RingAndScore.Create(bonds, points));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // When several six-rings exist, the one with the most double bonds wins, and the
            // earliest wins a tie. This is the ring that gets the inner double-bond line.
            if (sizedRings.Count > 0)
            {
                if (sizedRings.Count == 1)
                {
                    return sizedRings[0];
                }

                // take the ring that has the most double bonds
                RingAndScore bestRing = sizedRings[0];
                foreach(RingAndScore ring in sizedRings)
                {
                    if (ring.DoubleBondCount > bestRing.DoubleBondCount)
                    {
                        bestRing = ring;
                    }
                }
                return bestRing;
            }

            if (ringFirstBonds.Count > 0)
            {
                return RingAndScore.Create(ringFirstBonds, ringFirstPoints);
            }

            return null;
        }

        /// <summary>
        /// Finds a connection in a bond from all the pairs provided.
        /// </summary>
        /// <param name="allBonds">All bond pairs to iterate over.</param>
        /// <param name="bond">The bond not to match on.</param>
        /// <param name="first">The first to match on.</param>
        /// <returns>The bond with either its first or second point matching the point as long as it is not the same bond. May be null.</returns>
        private Bond FindConnection(List<Bond> allBonds, Bond bond, MoleculePoint first)
        {
            // This returns the first match in list order, or null when the point has no other bond
            // in the list.
            foreach (Bond bond2 in allBonds)
            {
                if (!ReferenceEquals(bond, bond2) && IsConnected(first, bond2))
                {
                    return bond2;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the connections.
        /// </summary>
        /// <param name="allBonds">The all bonds.</param>
        /// <param name="bond">The target bond.</param>
        /// <param name="point">The right point of the target bond.</param>
        /// <returns>All bonds in <paramref name="allBonds"/> that are not in <paramref name="bond"/> that are connected and match the <paramref name="point"/>.</returns>
        private List<Bond> FindConnections(List<Bond> allBonds, Bond bond, MoleculePoint point)
        {
            List<Bond> matchedBonds = new List<Bond>();

            foreach (Bond bond2 in allBonds)
            {
                if (!ReferenceEquals(bond, bond2) && IsConnected(point, bond2))
                {
                    matchedBonds.Add(bond2);
                }
            }
            return matchedBonds;
        }

        /// <summary>
        /// Is the point connected to this bond.
        /// </summary>
        /// <param name="findPoint">The point to match</param>
        /// <param name="bondItem">The bond to check.</param>
        /// <returns>True if matches the first or second side of the bond.</returns>
        private static bool IsConnected(MoleculePoint findPoint, Bond bondItem)
        {
            if (MatchFirst(findPoint, bondItem))
            {
                return true;
            }

            if (MatchSecond(findPoint, bondItem))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Is the point matched by the second point of the bond.
        /// </summary>
        /// <param name="findPoint">The point to match.</param>
        /// <param name="bondItem">The bond to check.</param>
        /// <returns>True if second side matches.</returns>
        private static bool MatchSecond(MoleculePoint findPoint, Bond bondItem)
        {
            return PointsMatch(findPoint, bondItem.Second);
        }

        /// <summary>
        /// Determines whether the point matches within a specified tolerance.
        /// </summary>
        /// <param name="findPoint">The find point.</param>
        /// <param name="matchPoint">The match point.</param>
        /// <returns></returns>
        private static bool PointsMatch(MoleculePoint findPoint, MoleculePoint matchPoint)
        {
            // floating point never match exactly, so need some tolerance.
            return Math.Abs(findPoint.XPos - matchPoint.XPos) < Tolerance &&
                   Math.Abs(findPoint.YPos - matchPoint.YPos) < Tolerance;
        }

        /// <summary>
        /// Is this the first point of the bond.
        /// </summary>
        /// <param name="findPoint">The point to match.</param>
        /// <param name="bondItem">The bond to check.</param>
        /// <returns>True if first side matches.</returns>
        private static bool MatchFirst(MoleculePoint findPoint, Bond bondItem)
        {
            return PointsMatch(findPoint, bondItem.First);
        }
    }
}
