/*
 * Keeps a map from product ID to ICyInstProd for the main product and the prerequisites it lists,
 * and reports which of them still need installing. The constructor loads every ICyInstProd through
 * BrileRaUtils and drops entries that the main product's PrerequisiteID list doesn't name. It then
 * rebuilds the map with the prerequisites first and the main product last. Later calls reshape
 * that same map: EnablePrerequisites replaces it with a chosen subset, UpdatePrerequisites removes
 * entries now INSTALLED, and UpdatePreqReq copies catalog minimum versions onto entries. The
 * static CheckBrileRaPrerequisiteStatus sets an entry's State from registry values.
 */
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Galdenia.BrileRa.Core;
using System.Resources;
namespace Galdenia.BrileRa.Core
{
    public class CyPrerequisiteMgr
    {
        /*Registry keys used by older brilera*/
        const string m_regGroupID = "productgroupid";
        /// <summary>
        /// These three names and m_regGroupID are value names that CheckBrileRaPrerequisiteStatus
        /// reads from each subkey under the live update key.
        /// </summary>
        const string m_releaseID = "releaseversion";
        const string m_installerVersion = "installerversion";
        const string m_installerPath = "installerpath";

        /// <summary>
        /// Keyed by each product's ProductID. After construction it holds only the main product and
        /// the prerequisites that product lists.
        /// </summary>
        Dictionary<string, ICyInstProd> m_productDetails;
        /// <summary>
        /// PopulatePrerequisiteData and OrderOfPrerequisite find the main entry by
        /// BrileRaCommonData.ProductID. UpdatePrerequisites and GetAllPrerequisite instead skip the
        /// entry whose key equals this value.
        /// </summary>
        string m_productId;

        public CyPrerequisiteMgr(string productID)
        {
            m_productId = productID;
            m_productDetails = new Dictionary<string, ICyInstProd>();
            // Needs the main product from BrileRaCommonData.ProductID to be among the loaded
            // interfaces; without it, the lookups inside throw KeyNotFoundException from this
            // constructor.
            PopulatePrerequisiteData();

        }

        /// <summary>
        /// Fetch all products product details from assembly
        /// </summary>
        private void PopulateProductData() 
        {
            List<ICyInstProd> iCyInstMgrList = new List<ICyInstProd>();
            BrileRaUtils.GetUtils().GetInterface<ICyInstProd>("ICyInstProd", ref iCyInstMgrList);

            foreach(ICyInstProd eachProduct in iCyInstMgrList)
            {
                m_productDetails.Add(GetProductIDFromGUID(eachProduct.ProductGuid.ToString()), eachProduct);
            }
        }

        /// <summary>
        /// Fetch all products product details from assembly
        /// </summary>
        private void PopulatePrerequisiteData() 
        {
            List<ICyInstProd> iCyInstMgrList = new List<ICyInstProd>();
            List<string> keysWhichNeedToBeRemoved = new List<string>();
            BrileRaUtils.GetUtils().GetInterface<ICyInstProd>("ICyInstProd", ref iCyInstMgrList);

            foreach(ICyInstProd eachProduct in iCyInstMgrList)
            {
                // A second product with the same ProductID makes Add throw. The exception is
                // wrapped in a CyErr and dropped, so the product loaded first is kept.
                try
                {
                    m_productDetails.Add(eachProduct.ProductID, eachProduct);
                }
                catch(Exception ex)
                {
                    CyErr err = new CyErr(ex);
                }
            }
            // The main product's own key is kept. Any other key missing from its PrerequisiteID
            // list is marked for removal.
            foreach (KeyValuePair<string, ICyInstProd>enumeratePrereqData in m_productDetails)
            {
                if (m_productDetails[BrileRaCommonData.ProductID].ProductID == enumeratePrereqData.Key)
                    continue;
                else 
                {
                    if (m_productDetails[BrileRaCommonData.ProductID].PrerequisiteID.Contains(enumeratePrereqData.Key) == false)
                    {
                        keysWhichNeedToBeRemoved.Add(enumeratePrereqData.Key);
                    }
                }
            }

            // Removal runs after the loop because removing from a Dictionary while enumerating it
            // throws InvalidOperationException.
            foreach (string key in keysWhichNeedToBeRemoved) 
            {
                m_productDetails.Remove(key);
            }
            OrderOfPrerequisite();

        }

        /// <summary>
        /// Builds a fresh dictionary. It inserts prerequisites in the order of the main product's
        /// PrerequisiteID list, skipping IDs that were not loaded, then adds the main product last
        /// and swaps the new dictionary in. Example: with PrerequisiteID ["B", "A", "X"] and only
        /// A, B and the main product loaded, the insertion order becomes B, A, main.
        /// </summary>
        public CyErr OrderOfPrerequisite()
        {
            Dictionary<string, ICyInstProd> productDetails = new Dictionary<string,ICyInstProd>();
            List<string> prerequisiteIDs = new List<string>();
            ICyInstProd mainProductData = null;

            m_productDetails.TryGetValue(BrileRaCommonData.ProductID, out mainProductData);
            // If the main product is not in the map, mainProductData stays null and this line
            // throws NullReferenceException.
            prerequisiteIDs = mainProductData.PrerequisiteID;

            foreach(string key in prerequisiteIDs)
            {
                try
                {
                    ICyInstProd prerequisiteData;
                    if (m_productDetails.TryGetValue(key, out prerequisiteData))
                    {
                        // An ID listed twice in PrerequisiteID makes this Add throw; the catch
                        // keeps the first one and the loop goes on.
                        productDetails.Add(key, prerequisiteData);
                    }
                }
                catch(Exception ex)
                {
                    CyErr err = new CyErr(ex);
                }
            }
            productDetails.Add(BrileRaCommonData.ProductID, mainProductData);
            m_productDetails.Clear();
            m_productDetails = productDetails;

            return CyErr.Ok;
        }

        /// <summary>
        /// Only prerequisites provided in the prereqIDs list are only considered
        /// </summary>
        /// <param name="prereqIDs">List of prerequisites whose status needs to checked for installation</param>
        /// <returns></returns>
        public CyErr EnablePrerequisites(List<string> prereqIDs) 
        {
            // The result replaces the whole map. Any entry not in prereqIDs, including the main
            // product unless it is listed, is gone afterwards.
            Dictionary<string, ICyInstProd> productDetails = new Dictionary<string, ICyInstProd>();
            foreach (string prereqID in prereqIDs) 
            {
                try
                {
                    ICyInstProd prerequisiteData;
                    // Unknown IDs are skipped silently. Each known entry has its status refreshed
                    // first, so only entries still not INSTALLED by the current check survive.
                    if (m_productDetails.TryGetValue(prereqID, out prerequisiteData))
                    {
                        prerequisiteData.UpdatePrerequisiteStatus();
                        if (prerequisiteData.State != CyPrerequisiteState.INSTALLED)
                        {
                            productDetails.Add(prereqID, prerequisiteData);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CyErr err = new CyErr(ex);
                }
            }
            m_productDetails.Clear();
            m_productDetails = productDetails;
            return CyErr.Ok;
        }

        /// <summary>
        /// Refreshes the status of every entry except the one keyed m_productId and drops those now
        /// reported INSTALLED. The excluded entry stays whatever its state.
        /// </summary>
        public CyErr UpdatePrerequisites()
        {
            List<string> nonInstalledPrerequisite = new List<string>();

            foreach (KeyValuePair<string, ICyInstProd> productData in m_productDetails)
            {
                if (productData.Key != m_productId) 
                {
                        productData.Value.UpdatePrerequisiteStatus();
                        if (productData.Value.State == CyPrerequisiteState.INSTALLED)
                        {
                            nonInstalledPrerequisite.Add(productData.Key);
                        }
                }
            }
            // Removal waits for this second loop for the same enumeration reason as in
            // PopulatePrerequisiteData. Remove on a missing key returns false rather than
            // throwing.
            foreach(string productID in nonInstalledPrerequisite)
            {
                try
                {
                    m_productDetails.Remove(productID);
                }
                catch(Exception)
                {
                    continue;
                }
            }
            return CyErr.Ok;
        }

        /// <summary>
        /// Get all prerequisite
        /// </summary>
        /// <param name="getMandatory">Mandatory flag; every pre-requisite missing in the system is returned</param>
        /// <returns></returns>
        public List<ICyInstProd>GetAllPrerequisite(bool getMandatory)
        {
            List<ICyInstProd> prerequisitePrductDetails = new List<ICyInstProd>();

            foreach(KeyValuePair<string, ICyInstProd> products in m_productDetails)
            {
                if (products.Key != m_productId)
                {
                    // Entries keyed m_productId are never returned. Whatever getMandatory is, a
                    // returned entry always has a State other than INSTALLED; the flag and
                    // Mandatory only choose which branch makes that test.
                    if (products.Value.Mandatory && getMandatory != false)
                    {
                        if (products.Value.State != CyPrerequisiteState.INSTALLED)
                        {
                            prerequisitePrductDetails.Add(products.Value);
                        }
                    }            
                    else if (products.Value.State != CyPrerequisiteState.INSTALLED)
                    {
                        prerequisitePrductDetails.Add(products.Value);
                    }
                    
                }
            }
           return prerequisitePrductDetails;
        }

        /// <summary>
        /// Get all prerequisite, which is not part of brilera
        /// </summary>
        public List<ICyInstProd> GetManualPrerequisites() 
        {
            List<ICyInstProd> prerequisitePrductDetails = new List<ICyInstProd>();
            //Filter out non-brilera pre-requisite from the list
            foreach (KeyValuePair<string, ICyInstProd> products in m_productDetails)
            {
                // The main product is not skipped here, so it is included when it is not a
                // BrileRa prerequisite and not installed.
                if (products.Value.BrileRaPrerequisite == false)
                {
                    // State is read as stored, without the refresh that EnablePrerequisites does
                    // first.
                    if (products.Value.State != CyPrerequisiteState.INSTALLED)
                    {
                        prerequisitePrductDetails.Add(products.Value);
                    }
                }
            }
            return prerequisitePrductDetails;
        }
        /// <summary>
        /// Gets pre-requisite details based on productID
        /// </summary>
        /// <param name="productID"></param>
        /// <returns>PrerequisiteData for requested pre-requisite</returns>
        public ICyInstProd GetPrerequisiteFromProductID(string productID) 
        {
            // A missing key throws KeyNotFoundException and a null ID throws
            // ArgumentNullException. Both are swallowed and null is returned, unlike
            // GetProductDetails, which lets the exception out.
            try
            {
                return m_productDetails[productID];
            }
            catch
            { 
            }
            return null;
        }

        public string GetProductIDFromGUID(string productGUID) 
        {
            foreach (KeyValuePair<string, ICyInstProd> productData in m_productDetails)
            {
                // Guid.ToString() gives lowercase hyphenated text and the input is lowercased, so
                // a hyphenated GUID in any letter case matches but a braced form does not. Returns
                // the entry's key, or String.Empty if nothing matches.
                if (productData.Value.ProductGuid.ToString() == productGUID.ToLower()) 
                {
                    return productData.Key;
                }
                
            }
            return String.Empty;
        }

        public string GetProductFromProductID(string productID) 
        {
            foreach (KeyValuePair<string, ICyInstProd> productData in m_productDetails)
            {
                // Compares both IDs lowercased, so "ABC" finds an entry whose ProductID is "abc".
                // It returns the dictionary key, not the product, and String.Empty when nothing
                // matches.
                if (productData.Value.ProductID.ToLower() == productID.ToLower()) 
                {
                    return productData.Key;
                }
            }
            return String.Empty;
        }

        internal CyErr UpdatePreqReq(CyCatalogMgr m_catalogMgr)
        {
            CyErr err = CyErr.Ok;
            // A null main catalog stops the update before any entry is touched.
            if (m_catalogMgr.GetMainProductCatalog() == null) 
            {
                return new CyErr("null main catalog");
            }
            // Only catalog prerequisites flagged BrileraPrerequisite are copied; entries for the
            // others are left as they were.
            foreach (CyPrerequisiteData prereqData in m_catalogMgr.GetMainProductCatalog().GetAllPrerequisites())
            {
                if (prereqData.BrileraPrerequisite == true) 
                {
                    try
                    {
                        // MinimumVersion goes to BrileRaMinVersion and MinimumReleaseID to
                        // PrerequisiteMinVersion. These are the two values
                        // CheckBrileRaPrerequisiteStatus compares against registry versions.
                        m_productDetails[prereqData.PrerequisiteID].BrileRaMinVersion = prereqData.MinimumVersion;
                        m_productDetails[prereqData.PrerequisiteID].PrerequisiteMinVersion = prereqData.MinimumReleaseID;
                    }
                    catch (Exception ex)
                    {
                        // A catalog ID with no entry in the map throws KeyNotFoundException here.
                        // The loop goes on, and only the last such failure is returned.
                        err = new CyErr(ex);
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Sets preq.State from registry subkeys under the live update key that share preq's
        /// ProductGroupID, starting from NOT_INSTALLED. It returns an error only on a
        /// SecurityException while opening the key. Every other path returns CyErr.Ok, and when
        /// opening the key or evaluating it fails, the state is NOT_INSTALLED.
        /// </summary>
        public static CyErr CheckBrileRaPrerequisiteStatus(ICyInstProd preq)
        {
            CyErr err = CyErr.Ok;
            Version brileraCurrVersion = new Version("0.0.0.0");
            Version brileraCurrReleaseID = new Version("0.0.0.0");
            RegistryKey brileraSubKey = null;
            RegistryKey brileraKey = null;
            preq.State = CyPrerequisiteState.NOT_INSTALLED;
            try
            {
                brileraKey = CyReghandler.GetCyReghandler().GetLiveUpdateKey(out err, false);
            }
            catch (System.Security.SecurityException)
            {
                return new CyErr("Cannot access Galdenia Registry");
            }
            catch
            {
                preq.State = CyPrerequisiteState.NOT_INSTALLED;
                return CyErr.Ok;
            }
            try
            {
                // A null key from GetLiveUpdateKey throws here and is caught below, which leaves
                // NOT_INSTALLED.
                if (brileraKey.GetSubKeyNames().Length == 0)
                {
                    preq.State = CyPrerequisiteState.NOT_INSTALLED;
                    return CyErr.Ok;
                }
                // The highest installer version and the highest release version are tracked
                // separately, so they can come from different subkeys of the same group.
                foreach (string brileraRegKeyID in brileraKey.GetSubKeyNames())
                {
                    try
                    {
                        brileraSubKey = brileraKey.OpenSubKey(brileraRegKeyID);
                        // A subkey whose needed values are missing, or hold text Version cannot
                        // parse, throws and is skipped by the catch below without affecting the
                        // others.
                        if (brileraSubKey.GetValue(m_regGroupID).ToString() == preq.ProductGroupID)
                        {
                            if (brileraCurrVersion.CompareTo(new Version(brileraSubKey.GetValue(m_installerVersion).ToString())) < 0)
                            {
                                brileraCurrVersion = new Version(brileraSubKey.GetValue(m_installerVersion).ToString());
                            }
                            if (brileraCurrReleaseID.CompareTo(new Version(brileraSubKey.GetValue(m_releaseID).ToString())) < 0)
                            {
                                brileraCurrReleaseID = new Version(brileraSubKey.GetValue(m_releaseID).ToString());
                            }
                        }
                        brileraSubKey.Close();
                    }

                    catch
                    {
                        // A subkey that throws is closed here.
                        if (brileraSubKey != null)
                            brileraSubKey.Close();
                    }
                }

                Version currProductMajorVersion = new Version(preq.ProductMajorVersion);
                if (currProductMajorVersion.CompareTo(brileraCurrReleaseID) > 0 || preq.BrileRaMinVersion.CompareTo(brileraCurrVersion) > 0)
                {
                    preq.State = CyPrerequisiteState.UPDATE_REQUIRED;
                }
                /* Brilera installed product version is older*/
                else if (preq.PrerequisiteMinVersion.CompareTo(brileraCurrReleaseID) > 0)
                {
                    preq.State = CyPrerequisiteState.UPDATE_ONLY_PRODUCT;
                }
                else
                {
                    preq.State = CyPrerequisiteState.INSTALLED;
                }
            }
            catch (Exception e)
            {
                // Any failure here, such as a ProductMajorVersion that Version cannot parse, is
                // wrapped and dropped, and the state falls back to NOT_INSTALLED.
                CyErr err1 = new CyErr(e);
                preq.State = CyPrerequisiteState.NOT_INSTALLED;
            }
            finally
            {
                if (brileraKey != null)
                    brileraKey.Close();
            }

            return CyErr.Ok;
        }

        /// <summary>
        /// Unlike GetPrerequisiteFromProductID, an unknown ID throws KeyNotFoundException to the
        /// caller.
        /// </summary>
        public ICyInstProd GetProductDetails(string productID) 
        {
            return m_productDetails[productID];
        }
    }
}
