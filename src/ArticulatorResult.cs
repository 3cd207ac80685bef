/*
 * Holds one articulator movement result for a jaw: an optional dynamic imprint range image tagged
 * as upper- or lower-jaw, the movement transformation matrices, and metadata such as articulator
 * name and movement type. Assigning the image or the jaw re-wires a handler on the image's
 * save-to-file query. When the jaw carries a real tilt matrix, that handler asks the user whether
 * to write with the identity or the inverted tilt matrix. Static helpers scan a jaw's results to
 * report which sides have usable imprints and whether teeth have opposing-jaw imprints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;

namespace EvreNor
{
    [Serializable]
    public class ArticulatorResult : IDisposable
    {
        Nullable<Boolean> m_VirtualJawImprintOfUpperJaw = null;
        RangeImageObject m_VirtualJawImprint = null;
        List<Matrix4> m_MovementTransformations = null;
        IJaw m_Jaw = null;

        #region cs-Design
        public ArticulatorResult(IJaw jaw)
        {
            m_Jaw = jaw;
        }
        ~ArticulatorResult()
	    {
	    }
        /// <summary>
        /// Disposes the owned range image and drops both references; the jaw reference is kept.
        /// </summary>
        public void Dispose()
        {
            if (m_VirtualJawImprint != null)
                m_VirtualJawImprint.Dispose();

            m_VirtualJawImprint = null;
            m_MovementTransformations = null;
        }
        #endregion

        /// <summary>
        /// It is possible that this range image is zero, if the imprinting was not successfull.
        /// </summary>
        private Matrix4 _DynamicImprintRangeImageMatrixInitial = Matrix4.Identity;
        public Matrix4 DynamicImprintRangeImageMatrixInitial
        {
            get
            {
                // A zero matrix marks a failed imprint, so callers get the identity instead of a
                // zero matrix.
                if (this._DynamicImprintRangeImageMatrixInitial.isZero == false)
                    return this._DynamicImprintRangeImageMatrixInitial;

                return Matrix4.Identity;
            }
            set
            {
                this._DynamicImprintRangeImageMatrixInitial = value;
            }
        }

        public RangeImageObject DynamicImprintRangeImage
        {
            get { return m_VirtualJawImprint; }
            set
            {
                if (m_VirtualJawImprint != null)
                    m_VirtualJawImprint.OnSaveToFileByUserQueryMatrix -= DynamicImprintRangeImage_OnSaveToFileByUserQueryMatrix;

                m_VirtualJawImprint = value;
                // The initial matrix is captured from the image's world matrix at assignment time,
                // so later moves of the image do not change it; assigning null resets it to
                // identity.
                this._DynamicImprintRangeImageMatrixInitial = m_VirtualJawImprint != null ? m_VirtualJawImprint.MatrixToWorld : Matrix4.Identity;


                if (m_VirtualJawImprint != null)
                {
                    // Removing before adding keeps the handler attached only once, even when the
                    // same image is assigned again.
                    m_VirtualJawImprint.OnSaveToFileByUserQueryMatrix -= DynamicImprintRangeImage_OnSaveToFileByUserQueryMatrix;
                    m_VirtualJawImprint.OnSaveToFileByUserQueryMatrix += DynamicImprintRangeImage_OnSaveToFileByUserQueryMatrix;
                }
            }
        }

        public List<Matrix4> MovementTransformations
        {
            // Returns a fresh copy so callers cannot alter the stored list; with no list set, the
            // List constructor throws ArgumentNullException.
            get { return new List<Matrix4>(m_MovementTransformations); }
            set { m_MovementTransformations = value; }
        }

        public Nullable<Matrix4> ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix { get; set; }

        /// <summary>
        /// For example "ARU.Sim"
        /// </summary>
        public string ArticulatorName { get; set; }

        /// <summary>
        /// For example lat_r or prot_b or none;
        /// </summary>
        public ArticulatorMovementType MovementType { get; set; }

        /// <summary>
        /// False, wenn eine Manuelle Artikulation durchgeführt wurde.
        /// </summary>
        public bool CreatedByAutoArticulator { get; set; }


        /// <summary>
        /// Null, wenn dies bisher undefiniert ist. Ansonsten:
        /// true, wenn Oberkiefer; false, wenn Unterkiefer
        /// </summary>
        public Nullable<Boolean> IsDynamicImprintRangeImageOfUpperJaw
        {
            get { return m_VirtualJawImprintOfUpperJaw; }
            set { m_VirtualJawImprintOfUpperJaw = value; }
        }

        public IJaw Jaw
        {
            get { return m_Jaw; }
            set
            {
                if (m_Jaw != null) // während man im Projekt navigiert
                    if (this.DynamicImprintRangeImage != null)
                        this.DynamicImprintRangeImage.OnSaveToFileByUserQueryMatrix -= DynamicImprintRangeImage_OnSaveToFileByUserQueryMatrix;

                m_Jaw = value;

                if (m_Jaw != null)
                    if (this.DynamicImprintRangeImage != null)
                    {
                        // Same remove-then-add pattern as the image setter; the handler is
                        // re-attached only for a non-null jaw, so setting null after a jaw leaves
                        // it detached.
                        this.DynamicImprintRangeImage.OnSaveToFileByUserQueryMatrix -= DynamicImprintRangeImage_OnSaveToFileByUserQueryMatrix;
                        this.DynamicImprintRangeImage.OnSaveToFileByUserQueryMatrix += DynamicImprintRangeImage_OnSaveToFileByUserQueryMatrix;
                    }
            }
        }

        /// <summary>
        /// Only results whose imprint exists, has image data and has a known side count; a result
        /// with an undefined side is ignored. Example: one lower-jaw imprint plus one without data
        /// give hasUpper false, hasLower true.
        /// </summary>
        public static void HasUpperOrLowerResults(Jaw jaw, out bool hasUpper, out bool hasLower)
        {
            hasUpper = hasLower = false;
            if (jaw?.ArticulatorResults == null || jaw.ArticulatorResults.Values == null)
                return;

            foreach (var articulatorResult in jaw.ArticulatorResults.Values)
            {
                if (articulatorResult.DynamicImprintRangeImage != null
                    && articulatorResult.DynamicImprintRangeImage.HasImage)
                {
                    if (articulatorResult.IsDynamicImprintRangeImageOfUpperJaw.HasValue)
                    {
                        if (articulatorResult.IsDynamicImprintRangeImageOfUpperJaw.Value)
                            hasUpper = true;
                        else
                            hasLower = true;
                    }
                }
            }
        }

        public static bool HasResultsForTeeth(IEnumerable<Tooth> tryTeeth)
        {
            bool hasBlock = tryTeeth.Any(t => t != null && t.Jaw != null);
            if (!hasBlock)
                return false;

            // The jaw of the first tooth that has one is used for all teeth.
            Jaw jaw = tryTeeth.First(t => t != null && t.Jaw != null).Jaw;
            HasUpperOrLowerResults(jaw, out bool hasUpperResult, out bool hasLowerResult);

            bool hasUpper = tryTeeth.Any(t => t != null && t.IsUpper.HasValue && t.IsUpper.Value);
            bool hasLower = tryTeeth.Any(t => t != null && t.IsUpper.HasValue && !t.IsUpper.Value);
            // True when the teeth include an upper tooth and the jaw has a lower-jaw imprint, or
            // vice versa. Example: upper teeth only with just an upper-jaw imprint give false.
            return (hasUpper && hasLowerResult) || (hasLower && hasUpperResult);
        }

        public static bool HasAnyValidRangeImage(Dictionary<ArticulatorMovementType, ArticulatorResult> articulatorResults)
        {
            if (articulatorResults == null || articulatorResults.Values == null)
                return false;

            // Entries are assumed non-null; an empty dictionary gives false.
            return articulatorResults.Values.Any(ar => ar.HasValidRangeImage);
        }

        public bool HasValidRangeImage
        {
            // Same conditions that HasUpperOrLowerResults checks per result.
            get { return this.IsDynamicImprintRangeImageOfUpperJaw.HasValue && this.DynamicImprintRangeImage != null && this.DynamicImprintRangeImage.HasImage; }
        }

        /// <summary>
        /// Each early return leaves out_cancel and outputMatrix exactly as the caller passed them.
        /// </summary>
        private void DynamicImprintRangeImage_OnSaveToFileByUserQueryMatrix(ViewerObject objThatShallBeSavedByUser, MeshFileFormat fmt, string TargetFileName, ref Boolean out_cancel, ref Matrix4 outputMatrix)
        {
            if (!(objThatShallBeSavedByUser is RangeImageObject))
                return;

            if (this.Jaw == null)
                return;

            if (Viewer.CustomerDisableOutputWriting)
            {
                // With output writing disabled the save is cancelled outright.
                out_cancel = true;
                return;
            }

            if (!Config.ApplicationSettings.SaveByUserAsksForMatrixType)
                return;

            bool hasTiltMatrix = false;
            if (this.Jaw != null)
            {
                // A tilt matrix counts only when it is finite, non-zero and not identity;
                // otherwise there is nothing to choose between and the user is not asked.
                if (!this.Jaw.TiltProjectMatrix.isNaN_Or_Infinity)
                {
                    if (!this.Jaw.TiltProjectMatrix.isZero && this.Jaw.TiltProjectMatrix != Matrix4.Identity)
                    {
                        hasTiltMatrix = true;
                    }
                }
            }

            if (!hasTiltMatrix)
                return;

            if (hasTiltMatrix)
            {
                int msgBoxResult = DentalConfig.MultiMessageBox.Show("SaveFileByUserMatrixTypeQuestion", new string[] { "SaveFileByUserMatrixTypeDefault", "SaveFileByUserMatrixTypeInOriginalScanData" });
                // Zero (the first option) or a negative result writes with the identity matrix; 1
                // writes with the inverse of the tilt matrix; any other value leaves outputMatrix
                // unchanged.
                if (msgBoxResult <= 0)
                {
                    outputMatrix = Matrix4.Identity;
                    return;
                }
                else if (msgBoxResult == 1)
                {
                    // user hat also "SaveFileByUserMatrixTypeInOriginalScanData" ausgesucht.  
                    outputMatrix = this.Jaw.TiltProjectMatrix.Inverse();
                }

            }
        }

    }
}
