/*
 * Keeps a list of registrations, looks one up by frame pair and type labels, and copies the whole
 * list. The descriptor class pairs the collection type with a color and a display name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Mice.LinearAlgebra;
using Mice.Nodes;

namespace Mice.Types
{
	internal class RegistrationCollectionIODescriptior : NodeIOColorDescriptor
    {
        public RegistrationCollectionIODescriptior()
        {
            IOColor = Color.DodgerBlue;
            IOType = typeof(RegistrationCollection);
            Name = "Registration Collection";
        }
    }

    internal class RegistrationCollection
    {
        public List<Registration> Registrations;

        public RegistrationCollection()
        {
            Registrations = new List<Registration>();
        }

        public Registration GetRegistration(string fromID,
            string toID,
            Registration.RegistrationMatrixType matrixType,
            Registration.RegistrationTypeCode matrixTypeCode)
        {
            Registration selectedReg = null;
            // Scans the list in order, and the first entry matching both frame names (ordinal,
            // case-sensitive) and both type labels wins, so later duplicates are never reached.
            for (int i = 0; i < Registrations.Count; i++)
            {
                if (Registrations[i].FromFrameOfReference.Equals(fromID)
                    && Registrations[i].ToFrameOfReference.Equals(toID)
                    && Registrations[i].MatrixType == matrixType
                    && Registrations[i].MatrixTypeCode == matrixTypeCode)
                {
                    // A Clone is returned, so reassigning fields on the result leaves the stored
                    // entry as it was; null comes back when nothing matches.
                    selectedReg = Registrations[i].Clone();
                    break;
                }
            }
            return selectedReg;
        }

        public RegistrationCollection Clone()
        {
            RegistrationCollection regColl = new RegistrationCollection();
            foreach (Registration reg in Registrations)
            {
                regColl.Registrations.Add(reg.Clone());
            }
            return regColl;
        }
    }
}
