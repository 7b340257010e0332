/*
 * Tidies a plant object's child hierarchy in the Unity editor as well as in play mode, once data
 * services are up. Each Update first lifts the children of any direct child whose name contains
 * "Bundle" or "bundle" up into this object. It then renames branch and bud children to fixed
 * names, strips the lone child from stem, branch and bud objects, and destroys the emptied
 * bundles. Already-fixed names come out unchanged, so repeated runs keep the same result.
 */
using ElriNix;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace QuestForBuds
{
[ExecuteInEditMode]
public class PlantStageEditorHelper : MonoBehaviour {



    void Update()
    {
            // With no DataManager instance, the whole cleanup is skipped for this call.
            if (DataManager.instance == null)
                return;
            
            // Services are loaded here, and the cleanup then carries on in the same call.
            if (!DataManager.instance.isInitialized) {
            
                DataManager.instance.LoadDataAndServices ();
                    
            
            }





            Debug.Log ("Inspect " + gameObject.name);


           int count = 0;
           List<GameObject> destroyArr = new List<GameObject>();




           // This starts true so one pass always runs. Passes repeat until one moves nothing, so a
           // bundle lifted out of another bundle is drained on a later pass.
           bool didMovedBundle = true;

          


           while (didMovedBundle == true) {

              didMovedBundle = false;



                      // The count is read once per pass, so children lifted in beyond it are
                      // reached only on the next pass.
                      count = gameObject.transform.childCount;

                     for (int i = 0; i < count; i++) {

                                        Transform g = gameObject.transform.GetChild (i);

                                        if (g != null) {
                                             if (g.gameObject.name.Contains ("Bundle") || g.gameObject.name.Contains ("bundle")) {

                                                       // Each lifted child takes the bundle's slot and
                                                       // pushes the bundle one place right, which keeps the
                                                       // children in order where the bundle stood. For
                                                       // example, a bundle at index 2 holding A and B
                                                       // leaves A at 2, B at 3 and the bundle at 4.
                                                       int originSiblingIndex = g.gameObject.transform.GetSiblingIndex ();

                                                   while (g.gameObject.transform.childCount > 0) {
                                                          Transform target = g.gameObject.transform.GetChild (0);


                                                            target.SetParent (gameObject.transform);
                                                            target.SetSiblingIndex (originSiblingIndex);
                                                            originSiblingIndex++;

                                                         didMovedBundle = true;
                                                  }





                                          }

                             }
                     }

                  



           }






           count = gameObject.transform.childCount;





           // Renames run before the stem, branch and bud test below, so a child renamed here is
           // handled by that test in the same iteration.
           for (int i = 0; i < count; i++) {

                   Transform g = gameObject.transform.GetChild (i);


               if (g != null) {


                   if (g.gameObject.name.Contains ("branch 01")) {
                       Debug.Log ("Rename " + g.gameObject.name + " => Branch 01");
                       g.gameObject.name = "Branch 01";
                   }
                   if (g.gameObject.name.Contains ("branch 02")) {
                       Debug.Log ("Rename " + g.gameObject.name + " => Branch 02");
                       g.gameObject.name = "Branch 02";
                   }
                   if (g.gameObject.name.Contains ("branch 03")) {
                       Debug.Log ("Rename " + g.gameObject.name + " => Branch 03");
                       g.gameObject.name = "Branch 03";
                   }
                   if (g.gameObject.name.Contains ("branch 04")) {
                       Debug.Log ("Rename " + g.gameObject.name + " => Branch 04");
                       g.gameObject.name = "Branch 04";
                   }
                   // Any name holding "bud", in either case, becomes "Sativa Bud", unless it names
                   // a hybrid or indica bud, which keeps its name.
                   if ((g.gameObject.name.Contains ("Bud") || g.gameObject.name.Contains ("bud"))
                       && !g.gameObject.name.Contains ("Hybrid") && !g.gameObject.name.Contains ("hybrid")
                       && !g.gameObject.name.Contains ("Indica") && !g.gameObject.name.Contains ("indica")) {
                       Debug.Log ("Rename " + g.gameObject.name + " => Sativa Bud");
                       g.gameObject.name = "Sativa Bud";
                   }
                   // After flattening, every bundle here is empty. Removal is only queued, since
                   // destroying a direct child mid-loop would shift the indices this loop walks.
                   if (g.gameObject.name.Contains ("Bundle") || g.gameObject.name.Contains ("bundle")) {
                       if (g.gameObject.transform.childCount == 0) {
                           destroyArr.Add (g.gameObject);
                       }
                   }
                   if (g.gameObject.name == "Stem" || g.gameObject.name.Contains ("Branch") || g.gameObject.name.Contains ("Hybrid Bud") || g.gameObject.name.Contains ("Sativa Bud") || g.gameObject.name.Contains ("Indica Bud")) {




                       // Only a single child is removed; with none, or with two or more, the
                       // object is left as it is. Destroying a grandchild leaves this loop's
                       // indices intact.
                       if (g.gameObject.transform.childCount == 1) {

                           Transform wrongChild = g.gameObject.transform.GetChild (0);

                           DestroyImmediate (wrongChild.gameObject);




                       }
                   }


               }







           }




           // This runs after the loop, so child positions stayed fixed while the loop walked them.
           foreach (GameObject go in destroyArr) {
                   DestroyImmediate (go);
            }




    }






}

}
