/*
 * Builds a bridge into the world one block column per step, working across a fixed width and then
 * forward along X while the deck slowly descends. After a warm-up, each step places a deck block,
 * railings on the two edge strokes and fill above, then emits particles at that spot.
 */
using UnityEngine;

public class BridgeBuildScript : MonoBehaviour {
    public int mnBaseX = 160;
    public int mnBaseZ = 160;
    public int BridgeWidth = 16;
    public int mnBridgeHeight = 170;
    int mnXPos = 0;
    int mnBridgeStroke = 0;
    public int mnRate = 1;
    public int mnDropRate = 8;
    public  ParticleSystem BuildSystem;

    int mnUpdates = 0;

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        WorldFrustrum lFrustrum = WorldScript.instance.mPlayerFrustrum;
        if (lFrustrum == null) {
            return;
        }

        mnUpdates++;

        // Building starts after 720 counted updates (12 * 60); frames without a frustum return
        // early and don't count.
        if (mnUpdates < 12 * 60) {
            return;
        }

        // mnRate and mnDropRate are modulo divisors, so a zero value makes these lines throw. The
        // stroke rises before building, so the first column is stroke 1. With width 16, stroke 16
        // wraps to 0 and X advances. Because row 0 satisfies 0 % 8 == 0, its wrap drops the height
        // from 170 to 169 for the next row.
        if ((mnUpdates % mnRate) == 0) {
            mnBridgeStroke++;
            if (mnBridgeStroke >= BridgeWidth) {
                if ((mnXPos % mnDropRate) == 0) {
                    mnBridgeHeight--;
                }
                mnBridgeStroke = 0;
                mnXPos++;
            }
            long lnX = 4611686017890516992L + mnBaseX + mnXPos;
            long lnY = 4611686017890516992L + mnBridgeHeight;
            long lnZ = 4611686017890516992L + mnBaseZ + mnBridgeStroke;
            if (mnBridgeStroke == 0 || mnBridgeStroke == (BridgeWidth - 1)) {
                for (int i = 1; i < 5; i++) {
                    WorldScript.instance.Build(lFrustrum, lnX, lnY + i, lnZ, (ushort)11, 0);
                }
            }

            WorldScript.instance.Build(lFrustrum, lnX, lnY, lnZ, (ushort)22, 0);
            // This fills the 11 blocks above the deck with type 1. On the edges, it starts above the
            // railing blocks placed just before.
            for (int i = (mnBridgeStroke == 0 || mnBridgeStroke == (BridgeWidth - 1)) ? 5 : 1; i < 12; i++) {
                WorldScript.instance.Build(lFrustrum, lnX, lnY + i, lnZ, (ushort)1, 0);
            }
            BuildSystem.transform.position = lFrustrum.GetCoordsToUnity (lnX, lnY, lnZ);
           BuildSystem.Emit(100);
        }
    }
}
