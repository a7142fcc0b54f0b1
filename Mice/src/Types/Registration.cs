/*
 * Describes one spatial registration: a transform matrix that maps coordinates from one frame of
 * reference to another, plus labels for the matrix kind and for how the registration was obtained.
 * ConvertTypeCode turns a textual code into the type-code enum. Inverse and Clone build new
 * registrations through the constructor, and Equals compares all six fields.
 */
using System;
using System.Text;
using Mice.LinearAlgebra;

namespace Mice.Types
{
	internal class Registration
    {
        public enum RegistrationMatrixType
        {
            RIGID,
            RIGID_SCALE,
            AFFINE
        }

        public enum RegistrationTypeCode
        {
            ImageContentBased,
            Fiducial,
            Visual,
            AcquisitionEquipment,
            FrameOfReferenceIdentity,
            Unknown
        }

        //The name of the From-Frame-of-referenceID
        public string FromFrameOfReference;

        //The name of the To-Frame-of-referenceID
        public string ToFrameOfReference;

        // Affine transform matrix from 'FromFrameOfReference' to 'ToFrameOfReference'
        public Matrix4 TransformMatrix;

        // Comment describing the type of registration and other relevant processing information
        public string Comment;

        // Type of transformation matrix
        public RegistrationMatrixType MatrixType;

        // Type of registration
        public RegistrationTypeCode MatrixTypeCode;

        public Registration(string fromFOR,
            string toFOR,
            Matrix4 transformMatrix,
            string comment,
            RegistrationMatrixType matrixType,
            RegistrationTypeCode matrixTypeCode)
        {
            FromFrameOfReference = fromFOR;
            ToFrameOfReference = toFOR;
            // The matrix is stored as the result of its Clone call, not as the reference the
            // caller passed in; Clone and Inverse both construct through here.
            TransformMatrix = transformMatrix.Clone();
            Comment = comment;
            MatrixType = matrixType;
            MatrixTypeCode = matrixTypeCode;
        }

        public static RegistrationTypeCode ConvertTypeCode(string code)
        {
            RegistrationTypeCode tCode;
            // Surrounding whitespace is removed first, so " 125022 " maps to Fiducial. Any
            // unlisted code, including an empty string, maps to Unknown, and a null code throws at
            // Trim.
            switch (code.Trim())
            {
                case "125021":
                    tCode = RegistrationTypeCode.FrameOfReferenceIdentity;
                    break;

                case "125022":
                    tCode = RegistrationTypeCode.Fiducial;
                    break;

                case "125025":
                    tCode = RegistrationTypeCode.Visual;
                    break;

                case "125024":
                    tCode = RegistrationTypeCode.ImageContentBased;
                    break;

                case "125023":
                    tCode = RegistrationTypeCode.AcquisitionEquipment;
                    break;

                default:
                    tCode = RegistrationTypeCode.Unknown;
                    break;
            }

            return tCode;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Produces a multi-line summary that ends with the matrix's own ToString text.
            sb.AppendLine("---- Registration ----");
            sb.AppendLine("Direction: " + FromFrameOfReference + " -> " + ToFrameOfReference);
            sb.AppendLine("Matrix type: " + (MatrixType.ToString()));
            sb.AppendLine("Matrix type code: " + (MatrixTypeCode.ToString()));
            sb.AppendLine("Comment: " + Comment);
            sb.AppendLine("Matrix: ");
            sb.AppendLine(TransformMatrix.ToString());

            return sb.ToString();
        }

        public Registration Inverse()
        {
            // The two frame names swap places and the matrix is replaced by its affine inverse;
            // the comment and both type labels carry over unchanged.
            return new Registration(ToFrameOfReference,
                FromFrameOfReference,
                TransformMatrix.InverseAffineTransform(),
                Comment,
                MatrixType,
                MatrixTypeCode);
        }

        public override bool Equals(object obj)
        {
            // Because of the exact type check, an instance of a derived class never equals a
            // Registration. Frame names and the comment are compared with string.Equals, which is
            // ordinal and case-sensitive.
            if (obj != null && obj.GetType() == typeof(Registration))
            {
                Registration reg = (Registration)obj;
                return (FromFrameOfReference.Equals(reg.FromFrameOfReference)
                    && ToFrameOfReference.Equals(reg.ToFrameOfReference)
                    && TransformMatrix.Equals(reg.TransformMatrix)
                    && Comment.Equals(reg.Comment)
                    && MatrixType == reg.MatrixType
                    && MatrixTypeCode == reg.MatrixTypeCode);
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public Registration Clone()
        {
            // Builds a new Registration with the same field values; the matrix passes through
            // Clone here and again inside the constructor.
            return new Registration(FromFrameOfReference,
                ToFrameOfReference,
                TransformMatrix.Clone(),
                Comment,
                MatrixType,
                MatrixTypeCode);
        }
    }
}
