/*
 * Builds terrain meshes for world segments on a dedicated worker thread, plus on-demand meshes for
 * custom object designs and workshop previews. The worker sleeps on an event until
 * KickRenderThread signals it. On each pass it takes the first of two layer groups flagged ready
 * for render and asks ProcessDirtyGraphics to pick the nearest dirty segment. RenderSegment then
 * walks that segment's 16x16x16 cubes and caches the 27 surrounding segments. For each visible
 * cube it gathers a 3x3x3 block of neighbour cubes, computes per-corner light and ambient
 * occlusion, and appends quads to the group's current layer through AddFace. When it finishes it
 * flags the group ready for mesh building, and clears the neighbour cache afterwards.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using System;

public class SegmentMeshRenderer {
    /// <summary>
    /// Static, so it is shared by every renderer instance; the worker loop sets it back to zero at
    /// the start of each pass.
    /// </summary>
    public static float WatchDogTimer;
    /// <summary>
    /// Each of these six values is 63 with exactly one of its six low bits cleared: 61 clears bit
    /// 1, 62 clears bit 0, 59 bit 2, 55 bit 3, 47 bit 4 and 31 bit 5.
    /// </summary>
    public const int LOADTOP = 61;
    public const int LOADBOTTOM = 62;
    public const int LOADNORTH = 59;
    public const int LOADSOUTH = 55;
    public const int LOADEAST = 47;
    public const int LOADWEST = 31;
    
    /// <summary>
    /// Multiplier applied once per opaque neighbour when shading a face corner; with 0.5, two
    /// opaque edge neighbours give 0.25, stored as vertex alpha 63.
    /// </summary>
    public float AO_FACTOR = 0.5f;
    /// <summary>
    /// Maps a texture id to its sprite rectangle in pixels; the face builders divide that rectangle
    /// by materialWidth and materialHeight to get UVs.
    /// </summary>
    public TerrainUVCoord segmentUVCoord;
    /// <summary>
    /// Two groups let the worker fill one while the other is still in use; the worker only writes
    /// into a group whose mbReadyForRender flag is set.
    /// </summary>
    public SegmentLayerGroup[] layerGroups;
    /// <summary>
    /// Group chosen by the worker for the current pass; RenderSegment, AddFacets and AddFace all
    /// write through it, so it must be set before any of them runs.
    /// </summary>
    SegmentLayerGroup targetLayerGroup;
    /// <summary>
    /// Separate group used only by RenderCustomDesign and RenderWorkshopPreview, so those calls
    /// never touch the groups the worker thread fills.
    /// </summary>
    SegmentLayerGroup customGroup;
    /// <summary>
    /// Second custom renderer instance, used only for design and preview meshes; mCustomRenderer
    /// serves the segment path on the worker thread.
    /// </summary>
    SegmentCustomRenderer mCustomMeshRenderer;

    // our parent
    public SegmentMeshCreator mParent;
    // our custom renderer
    SegmentCustomRenderer mCustomRenderer;

    // thread safe duplicates of material info from parent
    public float materialWidth;
    public float materialHeight;

    // pre cached data for adjacent cubes 
    ushort[] cubeCache;
    /// <summary>
    /// Both caches use 27 slots laid out as y*9 + z*3 + x, each axis running 0..2; slot 13 is the
    /// cube being drawn. CacheNeighbourData refills them for every cube before its faces are built.
    /// </summary>
    CubeData[] cubeDataCache;

    // pre cached pointers to our neighbor segments
    Segment[] segmentCache;

    // temp list to store all the dynamic designs we accounted for in graphics - used to figure out
    // if we need to reset the dynamic custom meshes
    List<int> mNewDynamicDesignList;

    /// <summary>
    /// Checked before each quad is added, so a layer holds at most 64996 + 4 = 65000 vertices. That
    /// stays below the 65535 limit of 16-bit mesh indices.
    /// </summary>
    public const int VERTEX_LIMIT = 64997;

    // thread save
    Thread mThread;
    /// <summary>
    /// Auto-reset, so each Set releases exactly one WaitOne in the worker loop and the event then
    /// closes again.
    /// </summary>
    AutoResetEvent ewh;
    /// <summary>
    /// Read by the worker loop on every pass; CleanUp sets it and then signals the event so a
    /// sleeping worker wakes up and sees it.
    /// </summary>
    public bool mbQuit;
    /// <summary>
    /// Set by ProcessDirtyGraphics whenever it sees any dirty segment, even one it could not render
    /// because it was busy; the loop sleeps only when this stays false.
    /// </summary>
    bool mbFoundWork;

    /// <summary>
    /// Static and set to true by every constructor. When true, static custom objects are built in a
    /// second pass into their own layers instead of being mixed into the terrain layers.
    /// </summary>
    public static bool mbSplitCustoms;

    /// <summary>
    /// Statistics shared by all instances and only used for log output in RenderSegment;
    /// PeakCustoms is the largest static-custom count seen in one segment.
    /// </summary>
    static int TotalCustomsAdded, TotalNodesWithCustoms, PeakCustoms;

    //-------------------------------------------------------------------------
    //	Initialize
    //-------------------------------------------------------------------------
    public SegmentMeshRenderer(SegmentMeshCreator parent) {
        // The constructor builds all buffers and caches and then starts the worker thread. The
        // thread blocks at its first WaitOne until KickRenderThread is called.
        mParent = parent;
        
        // babysit all the layers
        layerGroups = new SegmentLayerGroup[2];
        layerGroups[0] = new SegmentLayerGroup();
        layerGroups[1] = new SegmentLayerGroup();
        customGroup = new SegmentLayerGroup();


        // Sized from the shared segment material's main texture, so SegmentMeshCreator.instance
        // and its material must already exist when a renderer is constructed.
        segmentUVCoord = new TerrainUVCoord(
                SegmentMeshCreator.instance.segmentMaterial.mainTexture.width,
                SegmentMeshCreator.instance.segmentMaterial.mainTexture.height,
                128, 128, 9);

        // prepare our cubes
        cubeCache = new ushort[27];
        cubeDataCache = new CubeData[27];

        // prepare our segments
        segmentCache = new Segment[27];

        // The slots are already null in a new array; the call keeps the same reset path that
        // RenderSegment uses after each render.
        ClearSegmentCache();

        // Used by RenderSegment to classify each custom cube and to add static customs into the
        // target layer group.
        mCustomRenderer = new SegmentCustomRenderer( this );
        mNewDynamicDesignList = new List<int>();

        mCustomMeshRenderer = new SegmentCustomRenderer( this );

        // This is a static field, so constructing any renderer switches custom splitting back on
        // for all of them.
        mbSplitCustoms = true;

        // init thread stuff
        mbQuit = false;

        // Created unsignalled, so the worker started below waits at its first WaitOne until
        // something calls Set.
        ewh = new AutoResetEvent( false );
        mThread = new Thread( new ThreadStart( internalUpdate ) );

        // kickstart thread
        mThread.Start();
    }

    // call this prior to switching scene, etc
    public void CleanUp() {
        // wait for thread
        mbQuit = true;
        // mbQuit is already set at this point, so a worker that is still running stops on its next
        // loop check even when this early return is taken.
        if ( ewh == null ) {
            return;
        }

        if ( mThread == null ) {
            return;
        }

        // Wakes a worker that is blocked in WaitOne so it can see mbQuit and leave its loop.
        ewh.Set();

        // force kill after 10 seconds and report bug
        try {
            // The thread gets 10 seconds to finish its current segment before it is left to end with the process.
            if ( !mThread.Join( 10000 ) ) {
                // If the worker has not finished within 10000 ms it becomes a background thread,
                // so it no longer keeps the process alive at exit.
                mThread.IsBackground = true;
                Debug.Log( "Failed to close segment render thread, aborting" );
            }
        } catch ( System.Threading.ThreadStateException ) {
            // thread terminated by fire, no biggie
        }
        // Dropping the reference makes a second CleanUp call return at the null check above,
        // without signalling or joining again.
        mThread = null;
    }

    public void KickRenderThread() {
        // Releases one wait in the worker loop; call it whenever segments are marked
        // graphics-dirty or a layer group becomes ready for render again.
        ewh.Set();
    }

    //-------------------------------------------------------------------------
    //	Tick
    //-------------------------------------------------------------------------
    void internalUpdate() {
        // catch aborted thread
        try {
            // Worker thread body: it loops until mbQuit and renders at most one segment per pass.
            // It sleeps on ewh only when a group was free but no dirty segment was found.
            Debug.Log( "Segment render thread started" );
            bool lastOne = false;
            // initial wait
            ewh.WaitOne();
            while ( !mbQuit ) {
                // Cleared once per pass, so the value seen from outside is always measured from
                // the start of the current pass.
                WatchDogTimer = 0f;
                targetLayerGroup = null;
                // Takes the first group flagged ready, so group 0 is preferred whenever both are
                // free.
                for ( int i = 0; i < layerGroups.Length; i++ ) {
                    if ( layerGroups[i].mbReadyForRender ) {
                        targetLayerGroup = layerGroups[i];
                        break;
                    }
                }

                if ( targetLayerGroup != null ) {
                    // ProcessDirtyGraphics both renders a segment and refreshes mbFoundWork, which
                    // the wait check below depends on.
                    lastOne = ProcessDirtyGraphics();
                }

                // When no group is ready this check is skipped and the loop goes straight round to
                // look again. The worker sleeps only when a group was available and nothing dirty
                // was seen.
                if ( targetLayerGroup != null && !mbFoundWork ) {
                    ewh.WaitOne();
                }
            }

            Debug.Log( "Segment render thread terminated" );
        } catch ( ThreadAbortException ) {
            // An aborted worker lands here, and any other exception ends the loop after being
            // logged. In both cases the thread exits and no further segments are rendered by it.
            Debug.LogWarning( "Segment render thread killed with FIRE." );
        } catch ( Exception e ) {
            Debug.LogError( "Exception in Segment render thread" );
            Debug.LogException( e );
        }
    }

    /// <summary>
    /// Picks and renders one dirty segment. The player's own segment comes first; otherwise the
    /// whole load cube is scanned in Manhattan shells for the dirty, idle segment at the smallest
    /// squared distance. Ties go to the one most in line with the player's forward vector. Returns
    /// true only when a segment was rendered.
    /// </summary>
    bool ProcessDirtyGraphics() {
        WorldFrustrum frustrum = WorldScript.instance.mPlayerFrustrum;
        if ( frustrum == null || !WorldScript.instance.mbPlayerSpawned ) {
            return false;
        }

        // Half the load dimension, used as both the scan radius and the local index of the
        // player's segment. For example, mnLoadDim 9 gives radius 4 and centre 4, so local indices
        // run 0..8.
        int radius = frustrum.mnLoadDim >> 1;

        // sort out our player's segment
        int centre = radius;

        Segment segment;
        // Reset here so that a dirty segment that is already being processed still counts as work
        // and keeps the worker from sleeping.
        mbFoundWork = false;

        // force re-render of player segment
        segment = frustrum.GetSegmentLocal( centre, centre, centre );
        if ( segment == null ) {
            return false;
        }
        // The player's own segment is never reached by the shell loop, which starts at distance 1,
        // so it is checked first and rendered ahead of everything else.
        if ( segment.mbGraphicsDirty ) {
            mbFoundWork = true;
            if ( !segment.mbProcessing ) {
                RenderSegment( segment );
                return true;
            }
        }

        // The player's forward vector, used only to break ties between candidates that are at
        // equal squared distance.
        Vector3 centrePoint = WorldScript.instance.localPlayerInstance.mForwards;
        int segmentX = 0;
        int segmentZ = 0;
        int segmentY = 0;

        int tempX, tempZ, tempY;
        // bestSqDist starts at int.MaxValue, so the first idle dirty segment found always wins;
        // later ones replace it only when closer, or equally close and more in front.
        float bestDot = float.MinValue;
        int bestSqDist = int.MaxValue;

        // loop along looking for dirty segment, starting with closest
        for ( int i = 1; i <= radius * 3; i++ ) {
            // Shell i holds every offset with |z| + |x| + |y| = i. Shells run up to radius*3, the
            // largest Manhattan distance inside the cube. For i = 1 the loops produce the six face
            // neighbours: (±1,0,0), (0,±1,0) and (0,0,±1) in (z, x, y) order.
            int maxZ = ( i >= radius ) ? radius : i;

            for ( int z = -maxZ; z <= maxZ; z++ ) {
                int absZ = Mathf.Abs( z );
                // Clamped to radius so that x never leaves the load cube even when i is larger
                // than radius.
                int maxX = ( i - absZ >= radius ) ? radius : i - absZ;

                for ( int x = -maxX; x <= maxX; x++ ) {
                    // The y offset is whatever remains of the shell distance. Offsets above radius
                    // are skipped because they lie outside the cube; the negative y value is
                    // handled by the mirror case below.
                    int maxY = i - absZ - Mathf.Abs( x );
                    if ( maxY < -radius || maxY > radius )
                        continue;

                    // ( X, MaxY, Z )
                    tempX = centre + z;
                    // Loop z feeds the first argument of GetSegmentLocal and loop x the second.
                    // The dot-product vector and the stored best offsets follow the same argument
                    // order.
                    tempZ = centre + x;
                    tempY = centre + maxY;

                    segment = frustrum.GetSegmentLocal( tempX, tempZ, tempY );
                    if ( segment != null && segment.mbGraphicsDirty ) {
                        mbFoundWork = true;
                        if ( !segment.mbProcessing ) {
                            // A larger dot means the offset points more along the player's forward
                            // vector; it only matters when distances tie.
                            float dot = Vector3.Dot( new Vector3( z, x, maxY ), centrePoint );
                            int sqDist = x * x + z * z + maxY * maxY;
                            // Squared Euclidean distance, not shell number, decides the winner. So
                            // (1,1,0) with sqDist 2 beats (2,0,0) with sqDist 4 even though both
                            // lie in shell 2.
                            if ( sqDist == bestSqDist ) {
                                // pick the one in front
                                if ( dot > bestDot ) {
                                    bestDot = dot;
                                    segmentX = z;
                                    segmentZ = x;
                                    segmentY = maxY;
                                }
                            } else if ( sqDist < bestSqDist ) {
                                bestSqDist = sqDist;
                                bestDot = dot;
                                segmentX = z;
                                segmentZ = x;
                                segmentY = maxY;
                            }
                        }
                    }

                    // ( X, -MaxY, Z )
                    if ( maxY != 0 ) {
                        // Mirror of the cell above through the centre plane. It is skipped when
                        // maxY is 0 so the same segment is not tested twice.
                        tempY = centre - maxY;

                        segment = frustrum.GetSegmentLocal( tempX, tempZ, tempY );
                        if ( segment != null && segment.mbGraphicsDirty ) {
                            mbFoundWork = true;
                            if ( !segment.mbProcessing ) {
                                float dot = Vector3.Dot( new Vector3( z, x, -maxY ), centrePoint );

                                int sqDist = x * x + z * z + maxY * maxY;
                                // Same tie-break as the positive-y case. A strictly closer
                                // candidate in the next check also replaces the best and resets
                                // bestDot.
                                if ( sqDist == bestSqDist && dot > bestDot ) {
                                    // pick infront
                                    bestDot = dot;
                                    segmentX = z;
                                    segmentZ = x;
                                    segmentY = -maxY;
                                }
                                if ( sqDist < bestSqDist ) {
                                    bestSqDist = sqDist;
                                    bestDot = dot;
                                    segmentX = z;
                                    segmentZ = x;
                                    segmentY = -maxY;
                                }
                            }
                        }
                    }
                }
            }
        }

        // An offset of (0,0,0) can only mean no candidate was chosen, since the scan never visits
        // the centre segment itself.
        if ( segmentX == 0 && segmentZ == 0 && segmentY == 0 ) {
            return false;
        }

        tempX = centre + segmentX;
        tempZ = centre + segmentZ;
        tempY = centre + segmentY;

        // set segment
        segment = frustrum.GetSegmentLocal( tempX, tempZ, tempY );
        // The segment is fetched again and its flags checked once more before rendering, in case
        // its state changed during the scan.
        if ( segment == null ) {
            return false;
        }

        if ( segment.mbGraphicsDirty && !segment.mbProcessing ) {
            RenderSegment( segment );
            return true;
        }

        // couldn't find stuff
        return false;
    }

    //-------------------------------------------------------------------------
    //	Geometry building
    //-------------------------------------------------------------------------

    //-------------------------------------------------------------------------
    //	RenderSegment
    //-------------------------------------------------------------------------
    public void RenderSegment( Segment segment ) {
        // Precondition: targetLayerGroup has been set by the worker loop. Segments that are empty
        // or have no cube array are only marked clean; the layer group is not touched and stays
        // ready for render.
        if ( segment.mbIsEmpty && segment.mbGraphicsDirty ) {
            segment.mbGraphicsDirty = false;
            return;
        }
        if ( segment.maCubes == null ) {
            segment.mbGraphicsDirty = false;
            return;
        }
        // From here until the end the group belongs to this render: it is no longer ready for
        // render and will be flagged ready for mesh at the end.
        targetLayerGroup.mbReadyForRender = false;
        targetLayerGroup.Reset();
        mNewDynamicDesignList.Clear();

        // copy our material dims across from parent
        materialWidth = mParent.currentMaterialWidth;
        materialHeight = mParent.currentMaterialHeight;

        bool hasFaces = false;

        // setup some temp variables we're going to use a lot
        targetLayerGroup.mSegment = segment;

        // sort out our cache
        CacheNeighbourSegments();

        // keep a list of all the currently active dynamic designs
        if ( segment.mDynamicCustoms != null ) {
            // Records which dynamic design ids the segment already holds, so AddObjectFromDesign
            // can skip them.
            Dictionary<int, List<DynamicCustomObject>>.KeyCollection keys = segment.mDynamicCustoms.Keys;
            foreach ( int id in keys ) {
                mNewDynamicDesignList.Add( id );
            }
        }
        // customs counts every custom cube, including dynamic ones; facetCount counts cubes sent
        // to AddFacets; segmentCustomCount counts static customs actually added.
        int facetCount = 0;
        int customs = 0;

        int segmentCustomCount = 0;

        // A NullReferenceException anywhere in the two passes abandons this render; the catch
        // block below puts the group back and marks the segment clean.
        try {
            // check all cubes for non empty cubes
            for ( int y = 0; y < 16; y++ ) {
                for ( int x = 0; x < 16; x++ ) {
                    for ( int z = 0; z < 16; z++ ) {
                        // Cube index packs y into bits 8-11, x into bits 4-7 and z into bits 0-3.
                        // For example y=1, x=2, z=3 gives 256 + 32 + 3 = 291. Note that loop z is
                        // passed on as the face-builder x and loop x as its z.
                        int index = ( y << 8 ) + ( x << 4 ) + z;
                        // sort out cache
                        ushort cube = segment.maCubes[index];
                        CubeData data = segment.maCubeData[index];

                        // sort out custom design rendering
                        bool mbHandeled = false;

                        // A custom cube always sets hasFaces, whether or not any geometry is
                        // produced for it.
                        if ( CubeHelper.IsCustom( cube ) ) {
                            customs++;
                            hasFaces = true;

                            // check what kind of render we need to give
                            SegmentCustomRenderState ourRenderState = mCustomRenderer.GetRenderState( cube );
                            // Static customs are added inline only when splitting is off; with
                            // splitting on they fall to the final else, are marked handled and are
                            // added in the second pass.
                            if ( ourRenderState == SegmentCustomRenderState.Static && !mbSplitCustoms ) {
                                // add static customs to geometry
                                AddCustomFacets( targetLayerGroup, z, y, x, cube, ref data );
                                segmentCustomCount++;
                                mbHandeled = true;
                            } else if ( ourRenderState == SegmentCustomRenderState.NoDesign ) {
                                // replace with air
                                cube = 32511;
                                // A custom cube with no design is swapped for cube id 32511 with
                                // all six face flags set. It stays unhandled, so AddFacets draws
                                // it as an ordinary cube.
                                data.meFlags = (byte)( CubeMeshFlags.Top | CubeMeshFlags.Bottom | CubeMeshFlags.North | CubeMeshFlags.South | CubeMeshFlags.West | CubeMeshFlags.East );
                            } else if ( ourRenderState == SegmentCustomRenderState.Dynamic ) {
                                CustomObjectDesign design = CustomObjectManager.instance.GetDesignFromCube( cube );
                                // A dynamic cube with no design is skipped entirely: no object is
                                // added and no facets are drawn.
                                if ( design == null ) {
                                    Debug.LogWarning( "Tried to add dynamic object for non existing design?" );
                                    continue;
                                }
                                // Coordinates are passed in the same swapped order as AddFacets;
                                // AddObjectFromDesign adds them to the segment base to get world
                                // positions.
                                AddObjectFromDesign( z, y, x, design, data.meFlags, segment );
                                mbHandeled = true;
                            } else {
                                // All remaining custom states, including Static while splitting is
                                // on, produce nothing in this pass.
                                mbHandeled = true;
                            }
                        } else if ( CubeHelper.UsesOrientation( cube ) ) {
                            // Cubes that use orientation are marked handled, so no plain cube
                            // faces are built for them here.
                            mbHandeled = true;
                        }

                        // A cube with no face flags set has no visible face and is skipped; for
                        // the rest, AddFacets decides each face through ShouldRenderFacet.
                        if ( !mbHandeled && data.meFlags != 0 ) {
                            hasFaces = true;

                            AddFacets( z, y, x, cube, ref data );
                            facetCount++;
                        }
                    }
                }
            }

            // The layers are bumped first so static customs land in fresh layers tagged Custom
            // rather than sharing the terrain layers filled above.
            if ( mbSplitCustoms ) {
                targetLayerGroup.BumpAllLayers();
                targetLayerGroup.SetUsageType( SegmentObjectScript.ContentType.Custom );

                for ( int y = 0; y < 16; y++ ) {
                    for ( int x = 0; x < 16; x++ ) {
                        for ( int z = 0; z < 16; z++ ) {
                            // sort out cache
                            int index = ( y << 8 ) + ( x << 4 ) + z;
                            ushort cube = segment.maCubes[index];

                            if ( CubeHelper.IsCustom( cube ) ) {
                                SegmentCustomRenderState ourRenderState = mCustomRenderer.GetRenderState( cube );
                                if ( ourRenderState == SegmentCustomRenderState.Static ) {
                                    CubeData data = segment.maCubeData[index];
                                    // add static customs to geometry
                                    AddCustomFacets( targetLayerGroup, z, y, x, cube, ref data );
                                    segmentCustomCount++;
                                }
                            }
                        }
                    }
                }
            }
        }
        catch ( NullReferenceException ) {
            // our cache has changed due to world being destroyed - bail the hell out
            ClearSegmentCache();
            // The group is marked free again and the segment clean, so neither stays locked; the
            // segment is only drawn again if something marks it dirty later.
            targetLayerGroup.mbReadyForRender = true;
            segment.mbGraphicsDirty = false;
            return;
        }
        // Running totals across all segments and all renderer instances, kept only for the log
        // lines below.
        TotalCustomsAdded += segmentCustomCount;

        if ( segmentCustomCount > 0 ) {
            Debug.Log( "Generated Node with " + segmentCustomCount + " static Customs" );
            TotalNodesWithCustoms++;

            if ( segmentCustomCount > 100 ) {
                Debug.Log( "Generated Node with " + segmentCustomCount + " static Customs" );
                // TotalNodesWithCustoms is at least 1 inside this branch, so the division is safe.
                // For example 1200 customs over 8 nodes logs an average of 150.
                int avgPerNode = TotalCustomsAdded / TotalNodesWithCustoms;
                Debug.Log( "Created total of " + TotalNodesWithCustoms + " nodes with " + TotalCustomsAdded + " total Customs giving average of " + avgPerNode + " customs per node" );
            }

            if ( segmentCustomCount > PeakCustoms ) {
                PeakCustoms = segmentCustomCount;
                Debug.Log( "Most complicated node has " + PeakCustoms + " static customs" );
            }
        }

        // tally up total faces
        if ( segment.mbHasFaces != hasFaces ) {
            // The segment is asked to save only when its has-faces state actually changes.
            segment.mbHasFaces = hasFaces;
            segment.RequestSave();
        }

        // update segment
        segment.mbHasCustoms = customs > 0;
        // Clearing dirty before handing off means a segment changed again during the render has to
        // be marked dirty anew to be rebuilt.
        segment.mbGraphicsDirty = false;
        // Hands the filled group to the mesh-building side; the worker will not pick it again
        // until its mbReadyForRender flag is set once more.
        targetLayerGroup.mbReadyForMesh = true;

        // Releases the neighbour segment references so they are not held between renders.
        ClearSegmentCache();
    }

    //-------------------------------------------------------------------------
    //	RenderCustomDesign
    // renders a custom object into meshes/materials
    //-------------------------------------------------------------------------
    public void RenderCustomDesign( CustomObjectDesign design, ref Mesh[] meshes, ref Material[] materials ) {
        // Builds one mesh and material per non-empty layer of a design. The caller's arrays are
        // resized in place through ref: surplus meshes are destroyed and missing slots are added.
        // Layer order is primary, secondary, transparent, then water.
        customGroup.Reset();

        mCustomMeshRenderer.AddCustom( customGroup, -0.5f, -0.5f, -0.5f,
                                        design.maCubes, design.maFlags, design.maValues, 1, 
                                        design.mnDim, design.mbUnifiedTexture );

        // get our counts
        int layerCount = 0;
        // This counting pass must visit the layer lists in the same order and with the same
        // non-empty test as the filling pass below, or meshes and layers would not line up.
        foreach ( SegmentRendererLayer layer in customGroup.primaryTerrainLayers ) {
            if ( layer.verts.Count > 0 ) {
                layerCount++;
            }
        }
        foreach ( SegmentRendererLayer layer in customGroup.secondaryTerrainLayers ) {
            if ( layer.verts.Count > 0 ) {
                layerCount++;
            }
        }
        foreach ( SegmentRendererLayer layer in customGroup.transparentLayers ) {
            if ( layer.verts.Count > 0 ) {
                layerCount++;
            }
        }
        foreach ( SegmentRendererLayer layer in customGroup.waterLayers ) {
            if ( layer.verts.Count > 0 ) {
                layerCount++;
            }
        }

        // ensure the number of meshes we have is higher or equal to the number of
        // layers we want to create - trim off unused meshes
        if ( meshes == null ) {
            // A null array is replaced by new mesh and material arrays of exactly layerCount.
            meshes = new Mesh[layerCount];
            materials = new Material[layerCount];
        } else if ( meshes.Length > layerCount ) {
            // Meshes past layerCount are destroyed and their slots nulled, but the arrays keep
            // their length; the naming loop at the end skips the null slots.
            for ( int i = layerCount; i < meshes.Length; i++ ) {
                if ( meshes[i] != null ) {
                    UnityEngine.Object.Destroy( meshes[i] );

                    meshes[i] = null;
                    materials[i] = null;
                }
            }
        } else if ( meshes.Length < layerCount ) {
            // Existing meshes and materials move into the larger arrays and the old slots are
            // nulled. The new slots start null and are passed by ref to AddLayerToMesh.
            Mesh[] tempMesh = new Mesh[layerCount];
            Material[] tempMaterial = new Material[layerCount];
            for ( int i = 0; i < meshes.Length; i++ ) {
                tempMesh[i] = meshes[i];
                tempMaterial[i] = materials[i];

                meshes[i] = null;
                materials[i] = null;
            }
            meshes = tempMesh;
            materials = tempMaterial;
        }

        // update all meshes
        layerCount = 0;
        // layerCount is reused as the write index. Each non-empty layer gets its material from the
        // parent and its geometry written into the slot passed by ref.
        foreach ( SegmentRendererLayer layer in customGroup.primaryTerrainLayers ) {
            if ( layer.verts.Count > 0 ) {
                // build material, same as TerrainMaterial does in segment
                materials[layerCount] = mParent.GetMaterial( layer.layerType );

                // write layer to mesh
                mParent.AddLayerToMesh( ref meshes[layerCount], layer );
                layerCount++;
            }
        }

        foreach ( SegmentRendererLayer layer in customGroup.secondaryTerrainLayers ) {
            if ( layer.verts.Count > 0 ) {
                // build material, same as TerrainMaterial does in segment
                materials[layerCount] = mParent.GetMaterial( layer.layerType );

                // write layer to mesh
                mParent.AddLayerToMesh( ref meshes[layerCount], layer );
                layerCount++;
            }
        }

        foreach ( SegmentRendererLayer layer in customGroup.transparentLayers ) {
            if ( layer.verts.Count > 0 ) {
                // build material, same as TerrainMaterial does in segment
                materials[layerCount] = mParent.GetMaterial( layer.layerType );

                // write layer to mesh
                mParent.AddLayerToMesh( ref meshes[layerCount], layer );
                layerCount++;
            }
        }
        foreach ( SegmentRendererLayer layer in customGroup.waterLayers ) {
            if ( layer.verts.Count > 0 ) {
                // build material, same as TerrainMaterial does in segment
                materials[layerCount] = mParent.GetMaterial( layer.layerType );

                // write layer to mesh
                mParent.AddLayerToMesh( ref meshes[layerCount], layer );
                layerCount++;
            }
        }

        int nonEmpty = 0;

        // update meshes
        for ( int i = 0; i < meshes.Length; i++ ) {
            // Only slots holding a mesh are named; trailing null slots left by the trimming branch
            // are skipped.
            if ( meshes[i] != null ) {
                meshes[i].name = "Custom " + design.mName;
                nonEmpty++;
            }
        }
    }

    public void RenderWorkshopPreview( ushort[] cubeTypePreviewBuffer, byte[] cubeFlagsPreviewBuffer, ushort[] cubeValuePreviewBuffer, int dim, bool doUnified, ref Mesh[] meshes, ref Material[] materials ) {
        // Same layer-to-mesh procedure as RenderCustomDesign, fed from raw preview buffers of cube
        // types, flags and values with edge length dim instead of a stored design.
        customGroup.Reset();

        mCustomMeshRenderer.AddCustom( customGroup, -0.5f, -0.5f, -0.5f,
                                        cubeTypePreviewBuffer, cubeFlagsPreviewBuffer, cubeValuePreviewBuffer, 1, dim, doUnified );

        // get our counts
        int layerCount = 0;
        foreach ( SegmentRendererLayer layer in customGroup.primaryTerrainLayers ) {
            if ( layer.verts.Count > 0 ) {
                layerCount++;
            }
        }
        foreach ( SegmentRendererLayer layer in customGroup.secondaryTerrainLayers ) {
            if ( layer.verts.Count > 0 ) {
                layerCount++;
            }
        }
        foreach ( SegmentRendererLayer layer in customGroup.transparentLayers ) {
            if ( layer.verts.Count > 0 ) {
                layerCount++;
            }
        }
        foreach ( SegmentRendererLayer layer in customGroup.waterLayers ) {
            if ( layer.verts.Count > 0 ) {
                layerCount++;
            }
        }

        // ensure the number of meshes we have is higher or equal to the number of
        // layers we want to create - trim off unused meshes
        if ( meshes == null ) {
            meshes = new Mesh[layerCount];
            materials = new Material[layerCount];
        } else if ( meshes.Length > layerCount ) {
            for ( int i = layerCount; i < meshes.Length; i++ ) {
                if ( meshes[i] != null ) {
                    UnityEngine.Object.Destroy( meshes[i] );

                    meshes[i] = null;
                    materials[i] = null;
                }
            }
        } else if ( meshes.Length < layerCount ) {
            Mesh[] tempMesh = new Mesh[layerCount];
            Material[] tempMaterial = new Material[layerCount];
            for ( int i = 0; i < meshes.Length; i++ ) {
                tempMesh[i] = meshes[i];
                tempMaterial[i] = materials[i];

                meshes[i] = null;
                materials[i] = null;
            }
            meshes = tempMesh;
            materials = tempMaterial;
        }

        // update all meshes
        layerCount = 0;
        foreach ( SegmentRendererLayer layer in customGroup.primaryTerrainLayers ) {
            if ( layer.verts.Count > 0 ) {
                // build material, same as TerrainMaterial does in segment
                materials[layerCount] = mParent.GetMaterial( layer.layerType );

                // write layer to mesh
                mParent.AddLayerToMesh( ref meshes[layerCount], layer );
                layerCount++;
            }
        }

        foreach ( SegmentRendererLayer layer in customGroup.secondaryTerrainLayers ) {
            if ( layer.verts.Count > 0 ) {
                // build material, same as TerrainMaterial does in segment
                materials[layerCount] = mParent.GetMaterial( layer.layerType );

                // write layer to mesh
                mParent.AddLayerToMesh( ref meshes[layerCount], layer );
                layerCount++;
            }
        }

        foreach ( SegmentRendererLayer layer in customGroup.transparentLayers ) {
            if ( layer.verts.Count > 0 ) {
                // build material, same as TerrainMaterial does in segment
                materials[layerCount] = mParent.GetMaterial( layer.layerType );

                // write layer to mesh
                mParent.AddLayerToMesh( ref meshes[layerCount], layer );
                layerCount++;
            }
        }
        foreach ( SegmentRendererLayer layer in customGroup.waterLayers ) {
            if ( layer.verts.Count > 0 ) {
                // build material, same as TerrainMaterial does in segment
                materials[layerCount] = mParent.GetMaterial( layer.layerType );

                // write layer to mesh
                mParent.AddLayerToMesh( ref meshes[layerCount], layer );
                layerCount++;
            }
        }

        int nonEmpty = 0;

        // update meshes
        for ( int i = 0; i < meshes.Length; i++ ) {
            if ( meshes[i] != null ) {
                // nonEmpty gives each named mesh its own index in the name, and the final count is
                // logged.
                meshes[i].name = "Preview custom mesh " + nonEmpty;
                nonEmpty++;
            }
        }
        Debug.Log( "Created " + nonEmpty + " meshes for preview custom" );
    }

    /// <summary>
    /// Fills segmentCache with the 3x3x3 block of segments around the target, indexed (y+1)*9 +
    /// (z+1)*3 + (x+1); slot 13 is the segment itself. Offsets are multiplied by 16, the segment
    /// edge length.
    /// </summary>
    void CacheNeighbourSegments() {
        WorldFrustrum frustrum = WorldScript.instance.mPlayerFrustrum;
        // 3x3x3 area around current segment
        for ( int y = -1; y < 2; y++ ) {
            for ( int x = -1; x < 2; x++ ) {
                for ( int z = -1; z < 2; z++ ) {
                    // The centre slot reuses the segment being rendered instead of looking it up
                    // through the frustum.
                    if ( x == 0 && y == 0 && z == 0 ) {
                        // don't bother fetching ourselves
                        segmentCache[( y + 1 ) * 9 + ( z + 1 ) * 3 + ( x + 1 )] = targetLayerGroup.mSegment;
                        continue;
                    }

                    // A neighbour outside the loaded area may come back null; CacheNeighbourData
                    // treats a null slot like an ungenerated segment.
                    Segment neighbour = frustrum.GetSegment( targetLayerGroup.mSegment.baseX + x * 16,
                                                                targetLayerGroup.mSegment.baseY + y * 16,
                                                                targetLayerGroup.mSegment.baseZ + z * 16
                                                                );
                    segmentCache[( y + 1 ) * 9 + ( z + 1 ) * 3 + ( x + 1 )] = neighbour;
                }
            }
        }
    }

    /// <summary>
    /// Run after every render and on failure, so no stale segment is read during a later render.
    /// </summary>
    void ClearSegmentCache() {
        // emtpy out our segment cache
        for ( int i = 0; i < 27; i++ ) {
            segmentCache[i] = null;
        }
    }

    /// <summary>
    /// Draws the visible faces of one plain cube into the layer SelectLayer picks for it. The
    /// neighbour block must be cached before any face builder reads it.
    /// </summary>
    void AddFacets( int x, int y, int z, ushort cube, ref CubeData data ) {
        // get data for surrounding cubes
        CacheNeighbourData( x, y, z, cube, ref data );
		
        // The layer is chosen per cube, so neighbouring cubes of different types can land in
        // different layers of the group.
        targetLayerGroup.SelectLayer( cube );

        // Default paint value 4095/4096, just under 1. For a colourised cube it comes from the
        // cube's value, so mValue 2048 gives 0.5. It is stored in each vertex's uv2.x.
        float paintVal = 4095f / 4096f;
        if ( CubeHelper.IsColorised( cube ) ) {
            paintVal = data.mValue / 4096f;
        }

        // render facets
        if ( CubeHelper.ShouldRenderFacet( ref data, ((byte)CubeMeshFlags.Top ) ) ) {
            // Each face is tested on its own through ShouldRenderFacet, so a cube may produce
            // anywhere from zero to six quads.
            AddTopFace( x, y, z, cube, ref data, paintVal );
        }

        if ( CubeHelper.ShouldRenderFacet( ref data, ( (byte)CubeMeshFlags.Bottom ) ) ) {
            AddBottomFace( x, y, z, cube, ref data, paintVal );
        }

        if ( CubeHelper.ShouldRenderFacet( ref data, ( (byte)CubeMeshFlags.North ) ) ) {
            AddNorthFace( x, y, z, cube, ref data, paintVal );
        }

        if ( CubeHelper.ShouldRenderFacet( ref data, ( (byte)CubeMeshFlags.South ) ) ) {
            AddSouthFace( x, y, z, cube, ref data, paintVal );
        }

        if ( CubeHelper.ShouldRenderFacet( ref data, ( (byte)CubeMeshFlags.West ) ) ) {
            AddWestFace( x, y, z, cube, ref data, paintVal );
        }

        if ( CubeHelper.ShouldRenderFacet( ref data, ( (byte)CubeMeshFlags.East ) ) ) {
            AddEastFace( x, y, z, cube, ref data, paintVal );
        }
    }

    /// <summary>
    /// Static custom objects also get the neighbour block cached, and the caches are passed to the
    /// custom renderer together with the chosen layer group.
    /// </summary>
    void AddCustomFacets( SegmentLayerGroup targetLayerGroup, int x, int y, int z, ushort cube, ref CubeData data ) {
        // get data for surrounding cubes
        CacheNeighbourData( x, y, z, cube, ref data );

        mCustomRenderer.AddCustomSlot( targetLayerGroup, x, y, z, cube, ref data, cubeCache, cubeDataCache );
    }

    /// <summary>
    /// Copies the 27 cubes around (sx, sy, sz) into cubeCache and cubeDataCache, following into
    /// neighbour segments at the edges. It reads segmentCache, so CacheNeighbourSegments must
    /// already have run for this render.
    /// </summary>
    void CacheNeighbourData( int sx, int sy, int sz, int cube, ref CubeData data ) {
        // 3x3x3 area around current cube
        for ( int y = -1; y < 2; y++ ) {
            for ( int x = -1; x < 2; x++ ) {
                for ( int z = -1; z < 2; z++ ) {
                    int testX = sx + x, testZ = sz + z, testY = sy + y;
                    // segmentDif, adjSegZ and adjSegY are neighbour-segment indices 0..2 with 1
                    // meaning the current segment. For example sx=15 with x=+1 gives testX 16,
                    // which wraps to 0 and segmentDif 2, the segment on the +x side.
                    int segmentDif = 1;

                    int adjSegZ = 1, adjSegY = 1;

                    // -1 = backwards a segment, 0 = center, 1 = forwards a segment
                    if ( testX < 0 ) {
                        segmentDif--;
                        testX += 16;
                    } else if ( testX >= 16 ) {
                        segmentDif++;
                        testX -= 16;
                    }
                    if ( testZ < 0 ) {
                        adjSegZ--;
                        testZ += 16;
                    } else if ( testZ >= 16 ) {
                        adjSegZ++;
                        testZ -= 16;
                    }
                    if ( testY < 0 ) {
                        adjSegY--;
                        testY += 16;
                    } else if ( testY >= 16 ) {
                        adjSegY++;
                        testY -= 16;
                    }

                    // pull back stored segment
                    Segment look = segmentCache[adjSegY * 9 + adjSegZ * 3 + segmentDif];

                    // Missing, ungenerated or destroyed neighbours give cube id 0 with default
                    // data. The light helpers treat id 0 as invalid and substitute their defaults.
                    if ( look == null || !look.mbInitialGenerationComplete || look.mbDestroyed ) {
                        // out of bounds, return air - air should let the render
                        // cast shadows onto terrain
                        cubeCache[( y + 1 ) * 9 + ( z + 1 ) * 3 + ( x + 1 )] = 0;
                        cubeDataCache[( y + 1 ) * 9 + ( z + 1 ) * 3 + ( x + 1 )] = new CubeData();
                        continue;
                    }

                    // An empty neighbour segment gives cube id 1 with default data and no face
                    // flags, so edge cubes next to it still read real, non-zero cube ids.
                    if ( look.mbIsEmpty ) {
                        // empty segments contain AIR
                        cubeCache[( y + 1 ) * 9 + ( z + 1 ) * 3 + ( x + 1 )] = 1;
                        cubeDataCache[( y + 1 ) * 9 + ( z + 1 ) * 3 + ( x + 1 )] = new CubeData();
                        cubeDataCache[( y + 1 ) * 9 + ( z + 1 ) * 3 + ( x + 1 )].meFlags = 0;

                        continue;
                    }

                    // get the cube and data
                    cubeCache[( y + 1 ) * 9 + ( z + 1 ) * 3 + ( x + 1 )] = look.GetCubeNoChecking( testX, testY, testZ );
                    cubeDataCache[( y + 1 ) * 9 + ( z + 1 ) * 3 + ( x + 1 )] = look.GetCubeDataNoChecking( testX, testY, testZ );
                }
            }
        }
    }

    /// <summary>
    /// Fills all 27 cache slots with cube id 1 and default data, using the same bx + bz*3 + by*9
    /// layout as CacheNeighbourData.
    /// </summary>
    void CacheFakeNeighbourData() {
        for ( int by = 0; by < 3; by++ ) {
            for ( int bz = 0; bz < 3; bz++ ) {
                for ( int bx = 0; bx < 3; bx++ ) {
                    cubeCache[( bx ) + ( bz * 3 ) + ( by * 9 )] = 1;    // all air

                    cubeDataCache[( bx ) + ( bz * 3 ) + ( by * 9 )] = new CubeData();
                }
            }
        }
    }

    /// <summary>
    /// Reads the cell a face looks into, at cache coordinates 0..2 on each axis. That cell's own
    /// light levels are returned even when it is opaque; only an invalid id 0 falls back to the
    /// defaults.
    /// </summary>
    void GetMainLightData( int x, int y, int z, out bool isOpaque, out int sunLevel, out int torchLevel, out int lavaLevel, int sunDefault, int torchDefault, int lavaDefault ) {
        int selfCube = cubeCache[( y * 9 ) + ( z * 3 ) + ( x )];
        if ( selfCube == 0 ) {
            // 0 is invalid
            isOpaque = false;
            sunLevel = sunDefault;
            torchLevel = torchDefault;
            lavaLevel = lavaDefault;
        } else {
            CubeData otherData = cubeDataCache[( y * 9 ) + ( z * 3 ) + ( x )];
            isOpaque = !CubeHelper.IsCubeTransparent( selfCube );
            sunLevel = otherData.mSunLightLevel;
            torchLevel = otherData.mTorchLightLevel;
            lavaLevel = otherData.mLavaLightLevel;
        }
    }

    /// <summary>
    /// Like GetMainLightData, but an opaque cell returns the defaults, which callers set to the
    /// main cell's light. A solid block next to a face therefore adds the face's own light to the
    /// average instead of its stored levels.
    /// </summary>
    void GetSideLightData( int x, int y, int z, out bool isOpaque, out int sunLevel, out int torchLevel, out int lavaLevel, int sunDefault, int torchDefault, int lavaDefault ) {
        int selfCube = cubeCache[( y * 9 ) + ( z * 3 ) + ( x )];
        if ( selfCube == 0 ) {
            // 0 is invalid
            isOpaque = false;
            sunLevel = sunDefault;
            torchLevel = torchDefault;
            lavaLevel = lavaDefault;
        } else {
            CubeData otherData = cubeDataCache[( y * 9 ) + ( z * 3 ) + ( x )];
            isOpaque = !CubeHelper.IsCubeTransparent( selfCube );
            // For example, with main sun 12 and an opaque side cell, this side contributes 12 to
            // the corner average, not its own stored value.
            sunLevel = isOpaque ? sunDefault : otherData.mSunLightLevel;
            torchLevel = isOpaque ? torchDefault : otherData.mTorchLightLevel;
            lavaLevel = isOpaque ? lavaDefault : otherData.mLavaLightLevel;
        }
    }

    /// <summary>
    /// Builds the +y face. The cell above is the light source, and its eight neighbours in the same
    /// plane give per-corner light averages and occlusion. c and f are the z+1 and z-1 edges, d and
    /// e the x+1 and x-1 edges, and j, k, l, m the diagonals.
    /// </summary>
    void AddTopFace( float x, float y, float z, int cube, ref CubeData data, float paintCol ) {
        bool mainOpaq;
        int mainSun, mainTorch, mainLava;
        // Defaults of sun 15, torch 0 and lava 0 apply when the cell above is in a missing or
        // ungenerated segment.
        GetMainLightData( 1, 2, 1, out mainOpaq, out mainSun, out mainTorch, out mainLava, 15, 0, 0 );

        bool cOpaq;
        int cSun, cTorch, cLava;
        GetSideLightData( 1, 2, 2, out cOpaq, out cSun, out cTorch, out cLava, mainSun, mainTorch, mainLava );
        // Each opaque edge neighbour darkens the two corners it touches by AO_FACTOR.
        float fc1 = cOpaq ? AO_FACTOR : 1f;

        bool dOpaq;
        int dSun, dTorch, dLava;
        GetSideLightData( 2, 2, 1, out dOpaq, out dSun, out dTorch, out dLava, mainSun, mainTorch, mainLava );
        float fd2 = dOpaq ? AO_FACTOR : 1f;

        bool eOpaq;
        int eSun, eTorch, eLava;
        GetSideLightData( 0, 2, 1, out eOpaq, out eSun, out eTorch, out eLava, mainSun, mainTorch, mainLava );
        float fe2 = eOpaq ? AO_FACTOR : 1f;

        bool fOpaq;
        int fSun, fTorch, fLava;
        GetSideLightData( 1, 2, 0, out fOpaq, out fSun, out fTorch, out fLava, mainSun, mainTorch, mainLava );
        float ff1 = fOpaq ? AO_FACTOR : 1f;

        bool jOpaq;
        int jSun, jTorch, jLava;
        GetSideLightData( 2, 2, 2, out jOpaq, out jSun, out jTorch, out jLava, mainSun, mainTorch, mainLava );
        // When both edges at a corner are opaque, the diagonal cell cannot reach it, so the corner
        // uses the main light in place of the diagonal's light.
        bool fj = cOpaq && dOpaq;
        // The diagonal adds occlusion only when both edges beside it are clear; otherwise the
        // edges already account for that corner.
        float fj1 = !cOpaq && !dOpaq && jOpaq ? AO_FACTOR : 1f;

        bool kOpaq;
        int kSun, kTorch, kLava;
        GetSideLightData( 0, 2, 2, out kOpaq, out kSun, out kTorch, out kLava, mainSun, mainTorch, mainLava );
        bool fk = cOpaq && eOpaq;
        float fk2 = !cOpaq && !eOpaq && kOpaq ? AO_FACTOR : 1f;

        bool lOpaq;
        int lSun, lTorch, lLava;
        GetSideLightData( 2, 2, 0, out lOpaq, out lSun, out lTorch, out lLava, mainSun, mainTorch, mainLava );
        bool gj = fOpaq && dOpaq;
        float gj1 = !fOpaq && !dOpaq && lOpaq ? AO_FACTOR : 1f;

        bool mOpaq;
        int mSun, mTorch, mLava;
        GetSideLightData( 0, 2, 0, out mOpaq, out mSun, out mTorch, out mLava, mainSun, mainTorch, mainLava );
        bool gk = fOpaq && eOpaq;
        float gk2 = !fOpaq && !eOpaq && mOpaq ? AO_FACTOR : 1f;

        // Each channel is the average of four light levels (>> 2 divides by 4), and alpha is the
        // product of the corner's occlusion factors. For example sun 15, 15, 15, 11 gives 56 >> 2
        // = 14, and one opaque edge gives 0.5 * 255, stored as 127.
        Color32 topLeftCol = new Color32( (byte)( ( mainSun + fSun + eSun + ( gk ? mainSun : mSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + fTorch + eTorch + ( gk ? mainTorch : mTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + fLava + eLava + ( gk ? mainLava : mLava ) ) >> 2 ),
                                          (byte)( ff1 * fe2 * gk2 * 255f )
                                          );

        Color32 topRightCol = new Color32( (byte)( ( mainSun + fSun + dSun + ( gj ? mainSun : lSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + fTorch + dTorch + ( gj ? mainTorch : lTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + fLava + dLava + ( gj ? mainLava : lLava ) ) >> 2 ),
                                          (byte)( ff1 * fd2 * gj1 * 255f )
                                          );

        Color32 botLeftCol = new Color32( (byte)( ( mainSun + cSun + eSun + ( fk ? mainSun : kSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + cTorch + eTorch + ( fk ? mainTorch : kTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + cLava + eLava + ( fk ? mainLava : kLava ) ) >> 2 ),
                                          (byte)( fc1 * fe2 * fk2 * 255f )
                                          );

        Color32 botRightCol = new Color32( (byte)( ( mainSun + cSun + dSun + ( fj ? mainSun : jSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + cTorch + dTorch + ( fj ? mainTorch : jTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + cLava + dLava + ( fj ? mainLava : jLava ) ) >> 2 ),
                                          (byte)( fc1 * fd2 * fj1 * 255f )
                                          );

        // AddFace Params:
        // TopLeft, TopLeftUV
        // TopRight, TopRightUV
        // BottomLeft, BottomLeftUV
        // BottomRight, BottomRightUV
        // TopLeftColor, TopRightColor, BottomLeftColor, BottomRightColor,
        // Normal
        // Paint Value

        int texId = TerrainData.GetTopTexture( cube, data.mValue );
        // The texture id depends on the cube type and its value, so one cube type can show
        // different top textures.
        Rect spriteRect = segmentUVCoord.GetSprite( texId );

        // Sprite pixels become 0..1 UVs. For example a sprite at x 256, width 128 on a
        // 2048-pixel-wide material gives uLeft 0.125 and uRight 0.1875.
        float uLeft = spriteRect.x / materialWidth;
        float uRight = ( spriteRect.x / materialWidth ) + ( spriteRect.width / materialWidth );
        float vUp = spriteRect.y / materialHeight;
        float vDown = ( spriteRect.y / materialHeight ) + ( spriteRect.height / materialHeight );

        // Vertices lie on the plane y + 1. Each colour is built from the cells around the corner
        // in the same argument slot, for example the first corner (x, z) with the z-1 and x-1
        // edges.
        AddFace(
            new Vector3( x, y + 1, z ), new Vector2( uLeft, vUp ),
            new Vector3( x + 1, y + 1, z ), new Vector2( uRight, vUp ),
            new Vector3( x, y + 1, z + 1 ), new Vector2( uLeft, vDown ),
            new Vector3( x + 1, y + 1, z + 1 ), new Vector2( uRight, vDown ),
            topLeftCol, topRightCol, botLeftCol, botRightCol,
            Vector3.up,
            paintCol );
    }
   
    /// <summary>
    /// Builds the -y face from the cell below and that cell's plane neighbours, using the same
    /// edge, diagonal and occlusion rules as AddTopFace.
    /// </summary>
    void AddBottomFace( float x, float y, float z, int cube, ref CubeData data, float paintCol ) {
        bool mainOpaq;
        int mainSun, mainTorch, mainLava;
        GetMainLightData( 1, 0, 1, out mainOpaq, out mainSun, out mainTorch, out mainLava, 15, 0, 0 );

        bool cOpaq;
        int cSun, cTorch, cLava;
        GetSideLightData( 1, 0, 2, out cOpaq, out cSun, out cTorch, out cLava, mainSun, mainTorch, mainLava );
        float fc1 = cOpaq ? AO_FACTOR : 1f;

        bool dOpaq;
        int dSun, dTorch, dLava;
        GetSideLightData( 2, 0, 1, out dOpaq, out dSun, out dTorch, out dLava, mainSun, mainTorch, mainLava );
        float fd2 = dOpaq ? AO_FACTOR : 1f;

        bool eOpaq;
        int eSun, eTorch, eLava;
        GetSideLightData( 0, 0, 1, out eOpaq, out eSun, out eTorch, out eLava, mainSun, mainTorch, mainLava );
        float fe2 = eOpaq ? AO_FACTOR : 1f;

        bool fOpaq;
        int fSun, fTorch, fLava;
        GetSideLightData( 1, 0, 0, out fOpaq, out fSun, out fTorch, out fLava, mainSun, mainTorch, mainLava );
        float ff1 = fOpaq ? AO_FACTOR : 1f;

        bool jOpaq;
        int jSun, jTorch, jLava;
        GetSideLightData( 2, 0, 2, out jOpaq, out jSun, out jTorch, out jLava, mainSun, mainTorch, mainLava );
        bool fj = cOpaq && dOpaq;
        float fj1 = !cOpaq && !dOpaq && jOpaq ? AO_FACTOR : 1f;

        bool kOpaq;
        int kSun, kTorch, kLava;
        GetSideLightData( 0, 0, 2, out kOpaq, out kSun, out kTorch, out kLava, mainSun, mainTorch, mainLava );
        bool fk = cOpaq && eOpaq;
        float fk2 = !cOpaq && !eOpaq && kOpaq ? AO_FACTOR : 1f;

        bool lOpaq;
        int lSun, lTorch, lLava;
        GetSideLightData( 2, 0, 0, out lOpaq, out lSun, out lTorch, out lLava, mainSun, mainTorch, mainLava );
        bool gj = fOpaq && dOpaq;
        float gj1 = !fOpaq && !dOpaq && lOpaq ? AO_FACTOR : 1f;

        bool mOpaq;
        int mSun, mTorch, mLava;
        GetSideLightData( 0, 0, 0, out mOpaq, out mSun, out mTorch, out mLava, mainSun, mainTorch, mainLava );
        bool gk = fOpaq && eOpaq;
        float gk2 = !fOpaq && !eOpaq && mOpaq ? AO_FACTOR : 1f;

        Color32 topLeftCol = new Color32( (byte)( ( mainSun + fSun + eSun + ( gk ? mainSun : mSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + fTorch + eTorch + ( gk ? mainTorch : mTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + fLava + eLava + ( gk ? mainLava : mLava ) ) >> 2 ),
                                          (byte)( ff1 * fe2 * gk2 * 255f )
                                          );

        // The colour names here do not match AddFace's slot names; each colour is built for the
        // vertex passed in the same slot, such as the second slot (x, y, z+1) from the z+1 and x-1
        // cells.
        Color32 topRightCol = new Color32( (byte)( ( mainSun + cSun + eSun + ( fk ? mainSun : kSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + cTorch + eTorch + ( fk ? mainTorch : kTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + cLava + eLava + ( fk ? mainLava : kLava ) ) >> 2 ),
                                          (byte)( fc1 * fe2 * fk2 * 255f )
                                          );

        Color32 botLeftCol = new Color32( (byte)( ( mainSun + fSun + dSun + ( gj ? mainSun : lSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + fTorch + dTorch + ( gj ? mainTorch : lTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + fLava + dLava + ( gj ? mainLava : lLava ) ) >> 2 ),
                                          (byte)( ff1 * fd2 * gj1 * 255f )
                                          );

        Color32 botRightCol = new Color32( (byte)( ( mainSun + cSun + dSun + ( fj ? mainSun : jSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + cTorch + dTorch + ( fj ? mainTorch : jTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + cLava + dLava + ( fj ? mainLava : jLava ) ) >> 2 ),
                                          (byte)( fc1 * fd2 * fj1 * 255f )
                                          );

        // AddFace Params:
        // TopLeft, TopLeftUV
        // TopRight, TopRightUV
        // BottomLeft, BottomLeftUV
        // BottomRight, BottomRightUV
        // TopLeftColor, TopRightColor, BottomLeftColor, BottomRightColor,
        // Normal
        // Paint Value

        int texId = TerrainData.GetBottomTexture( cube, data.mValue );
        Rect spriteRect = segmentUVCoord.GetSprite( texId );
        float uLeft = spriteRect.x / materialWidth;
        float uRight = ( spriteRect.x / materialWidth ) + ( spriteRect.width / materialWidth );
        float vUp = spriteRect.y / materialHeight;
        float vDown = ( spriteRect.y / materialHeight ) + ( spriteRect.height / materialHeight );

        // The middle two vertices are in the opposite order from the top face, which reverses the
        // triangle winding for a face pointing down.
        AddFace(
             new Vector3( x, y, z ), new Vector2( uLeft, vUp ),
             new Vector3( x, y, z + 1 ), new Vector2( uLeft, vDown ),
             new Vector3( x + 1, y, z ), new Vector2( uRight, vUp ),
             new Vector3( x + 1, y, z + 1 ), new Vector2( uRight, vDown ),
            topLeftCol, topRightCol, botLeftCol, botRightCol,
            Vector3.down,
            paintCol
            );
    }

    /// <summary>
    /// Builds the face on the z+1 side, lit from the cell at z+1. Its neighbours above (c), below
    /// (f), at x+1 (d) and x-1 (e), plus the diagonals, shade the four corners.
    /// </summary>
    void AddNorthFace( float x, float y, float z, int cube, ref CubeData data, float paintCol ) {
        bool mainOpaq;
        int mainSun, mainTorch, mainLava;
        // The main sample is the cell in front of the face at z+1; a missing segment there gives
        // sun 15, torch 0, lava 0.
        GetMainLightData( 1, 1, 2, out mainOpaq, out mainSun, out mainTorch, out mainLava, 15, 0, 0 );

        bool cOpaq;
        int cSun, cTorch, cLava;
        GetSideLightData( 1, 2, 2, out cOpaq, out cSun, out cTorch, out cLava, mainSun, mainTorch, mainLava );
        float fc1 = cOpaq ? AO_FACTOR : 1f;

        bool dOpaq;
        int dSun, dTorch, dLava;
        GetSideLightData( 2, 1, 2, out dOpaq, out dSun, out dTorch, out dLava, mainSun, mainTorch, mainLava );
        float fd2 = dOpaq ? AO_FACTOR : 1f;

        bool eOpaq;
        int eSun, eTorch, eLava;
        GetSideLightData( 0, 1, 2, out eOpaq, out eSun, out eTorch, out eLava, mainSun, mainTorch, mainLava );
        float fe2 = eOpaq ? AO_FACTOR : 1f;

        bool fOpaq;
        int fSun, fTorch, fLava;
        GetSideLightData( 1, 0, 2, out fOpaq, out fSun, out fTorch, out fLava, mainSun, mainTorch, mainLava );
        float ff1 = fOpaq ? AO_FACTOR : 1f;

        bool jOpaq;
        int jSun, jTorch, jLava;
        GetSideLightData( 2, 2, 2, out jOpaq, out jSun, out jTorch, out jLava, mainSun, mainTorch, mainLava );
        bool fj = cOpaq && dOpaq;
        float fj1 = !cOpaq && !dOpaq && jOpaq ? AO_FACTOR : 1f;

        bool kOpaq;
        int kSun, kTorch, kLava;
        GetSideLightData( 0, 2, 2, out kOpaq, out kSun, out kTorch, out kLava, mainSun, mainTorch, mainLava );
        bool fk = cOpaq && eOpaq;
        float fk2 = !cOpaq && !eOpaq && kOpaq ? AO_FACTOR : 1f;

        bool lOpaq;
        int lSun, lTorch, lLava;
        GetSideLightData( 2, 0, 2, out lOpaq, out lSun, out lTorch, out lLava, mainSun, mainTorch, mainLava );
        bool gj = fOpaq && dOpaq;
        float gj1 = !fOpaq && !dOpaq && lOpaq ? AO_FACTOR : 1f;

        bool mOpaq;
        int mSun, mTorch, mLava;
        GetSideLightData( 0, 0, 2, out mOpaq, out mSun, out mTorch, out mLava, mainSun, mainTorch, mainLava );
        bool gk = fOpaq && eOpaq;
        float gk2 = !fOpaq && !eOpaq && mOpaq ? AO_FACTOR : 1f;
        
        Color32 topLeftCol = new Color32( (byte)( ( mainSun + cSun + eSun + ( fk ? mainSun : kSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + cTorch + eTorch + ( fk ? mainTorch : kTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + cLava + eLava + ( fk ? mainLava : kLava ) ) >> 2 ),
                                          (byte)( fc1 * fe2 * fk2 * 255f )
                                          );

        Color32 topRightCol = new Color32( (byte)( ( mainSun + cSun + dSun + ( fj ? mainSun : jSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + cTorch + dTorch + ( fj ? mainTorch : jTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + cLava + dLava + ( fj ? mainLava : jLava ) ) >> 2 ),
                                          (byte)( fc1 * fd2 * fj1 * 255f )
                                          );

        Color32 botLeftCol = new Color32( (byte)( ( mainSun + fSun + eSun + ( gk ? mainSun : mSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + fTorch + eTorch + ( gk ? mainTorch : mTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + fLava + eLava + ( gk ? mainLava : mLava ) ) >> 2 ),
                                          (byte)( ff1 * fe2 * gk2 * 255f )
                                          );

        Color32 botRightCol = new Color32( (byte)( ( mainSun + fSun + dSun + ( gj ? mainSun : lSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + fTorch + dTorch + ( gj ? mainTorch : lTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + fLava + dLava + ( gj ? mainLava : lLava ) ) >> 2 ),
                                          (byte)( ff1 * fd2 * gj1 * 255f )
                                          );

        // AddFace Params:
        // TopLeft, TopLeftUV
        // TopRight, TopRightUV
        // BottomLeft, BottomLeftUV
        // BottomRight, BottomRightUV
        // TopLeftColor, TopRightColor, BottomLeftColor, BottomRightColor,
        // Normal
        // Paint Value

        int texId = TerrainData.GetSideTexture( cube, data.mValue );
        Rect spriteRect = segmentUVCoord.GetSprite( texId );
        float uLeft = spriteRect.x / materialWidth;
        float uRight = ( spriteRect.x / materialWidth ) + ( spriteRect.width / materialWidth );
        float vUp = spriteRect.y / materialHeight;
        float vDown = ( spriteRect.y / materialHeight ) + ( spriteRect.height / materialHeight );

        // Vertices lie on the plane z + 1, with the upper pair first; the normal is
        // Vector3.forward.
        AddFace(
            new Vector3( x, y + 1, z + 1 ), new Vector2( uLeft, vUp ),
            new Vector3( x + 1, y + 1, z + 1 ), new Vector2( uRight, vUp ),
            new Vector3( x, y, z + 1 ), new Vector2( uLeft, vDown ),
            new Vector3( x + 1, y, z + 1 ), new Vector2( uRight, vDown ),
            topLeftCol, topRightCol, botLeftCol, botRightCol,
            Vector3.forward,
            paintCol
            );
    }

    /// <summary>
    /// Builds the face on the z-1 side from the cell at z-1, with the same sampling pattern as
    /// AddNorthFace mirrored onto that plane.
    /// </summary>
    void AddSouthFace( float x, float y, float z, int cube, ref CubeData data, float paintCol ) {
        bool mainOpaq;
        int mainSun, mainTorch, mainLava;
        GetMainLightData( 1, 1, 0, out mainOpaq, out mainSun, out mainTorch, out mainLava, 15, 0, 0 );

        bool cOpaq;
        int cSun, cTorch, cLava;
        GetSideLightData( 1, 2, 0, out cOpaq, out cSun, out cTorch, out cLava, mainSun, mainTorch, mainLava );
        float fc1 = cOpaq ? AO_FACTOR : 1f;

        bool dOpaq;
        int dSun, dTorch, dLava;
        GetSideLightData( 2, 1, 0, out dOpaq, out dSun, out dTorch, out dLava, mainSun, mainTorch, mainLava );
        float fd2 = dOpaq ? AO_FACTOR : 1f;

        bool eOpaq;
        int eSun, eTorch, eLava;
        GetSideLightData( 0, 1, 0, out eOpaq, out eSun, out eTorch, out eLava, mainSun, mainTorch, mainLava );
        float fe2 = eOpaq ? AO_FACTOR : 1f;

        bool fOpaq;
        int fSun, fTorch, fLava;
        GetSideLightData( 1, 0, 0, out fOpaq, out fSun, out fTorch, out fLava, mainSun, mainTorch, mainLava );
        float ff1 = fOpaq ? AO_FACTOR : 1f;

        bool jOpaq;
        int jSun, jTorch, jLava;
        GetSideLightData( 2, 2, 0, out jOpaq, out jSun, out jTorch, out jLava, mainSun, mainTorch, mainLava );
        bool fj = cOpaq && dOpaq;
        float fj1 = !cOpaq && !dOpaq && jOpaq ? AO_FACTOR : 1f;

        bool kOpaq;
        int kSun, kTorch, kLava;
        GetSideLightData( 0, 2, 0, out kOpaq, out kSun, out kTorch, out kLava, mainSun, mainTorch, mainLava );
        bool fk = cOpaq && eOpaq;
        float fk2 = !cOpaq && !eOpaq && kOpaq ? AO_FACTOR : 1f;

        bool lOpaq;
        int lSun, lTorch, lLava;
        GetSideLightData( 2, 0, 0, out lOpaq, out lSun, out lTorch, out lLava, mainSun, mainTorch, mainLava );
        bool gj = fOpaq && dOpaq;
        float gj1 = !fOpaq && !dOpaq && lOpaq ? AO_FACTOR : 1f;

        bool mOpaq;
        int mSun, mTorch, mLava;
        GetSideLightData( 0, 0, 0, out mOpaq, out mSun, out mTorch, out mLava, mainSun, mainTorch, mainLava );
        bool gk = fOpaq && eOpaq;
        float gk2 = !fOpaq && !eOpaq && mOpaq ? AO_FACTOR : 1f;

        Color32 topLeftCol = new Color32( (byte)( ( mainSun + cSun + eSun + ( fk ? mainSun : kSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + cTorch + eTorch + ( fk ? mainTorch : kTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + cLava + eLava + ( fk ? mainLava : kLava ) ) >> 2 ),
                                          (byte)( fc1 * fe2 * fk2 * 255f )
                                          );

        // Colours are paired with the vertex in the same AddFace slot: botLeftCol belongs to the
        // third slot (x+1, y+1, z), made from the cells above and at x+1.
        Color32 botLeftCol = new Color32( (byte)( ( mainSun + cSun + dSun + ( fj ? mainSun : jSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + cTorch + dTorch + ( fj ? mainTorch : jTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + cLava + dLava + ( fj ? mainLava : jLava ) ) >> 2 ),
                                          (byte)( fc1 * fd2 * fj1 * 255f )
                                          );

        Color32 topRightCol = new Color32( (byte)( ( mainSun + fSun + eSun + ( gk ? mainSun : mSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + fTorch + eTorch + ( gk ? mainTorch : mTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + fLava + eLava + ( gk ? mainLava : mLava ) ) >> 2 ),
                                          (byte)( ff1 * fe2 * gk2 * 255f )
                                          );

        Color32 botRightCol = new Color32( (byte)( ( mainSun + fSun + dSun + ( gj ? mainSun : lSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + fTorch + dTorch + ( gj ? mainTorch : lTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + fLava + dLava + ( gj ? mainLava : lLava ) ) >> 2 ),
                                          (byte)( ff1 * fd2 * gj1 * 255f )
                                          );

        // AddFace Params:
        // TopLeft, TopLeftUV
        // TopRight, TopRightUV
        // BottomLeft, BottomLeftUV
        // BottomRight, BottomRightUV
        // TopLeftColor, TopRightColor, BottomLeftColor, BottomRightColor,
        // Normal
        // Paint Value
        
        int texId = TerrainData.GetSideTexture( cube, data.mValue );
        Rect spriteRect = segmentUVCoord.GetSprite( texId );
        float uLeft = spriteRect.x / materialWidth;
        float uRight = ( spriteRect.x / materialWidth ) + ( spriteRect.width / materialWidth );
        float vUp = spriteRect.y / materialHeight;
        float vDown = ( spriteRect.y / materialHeight ) + ( spriteRect.height / materialHeight );

        // The second and third vertices are swapped relative to AddNorthFace, which reverses the
        // winding so the face points toward -z.
        AddFace(
           new Vector3( x, y + 1, z ), new Vector2( uLeft, vUp ),
           new Vector3( x, y, z ), new Vector2( uLeft, vDown ),
           new Vector3( x + 1, y + 1, z ), new Vector2( uRight, vUp ),
           new Vector3( x + 1, y, z ), new Vector2( uRight, vDown ),
           topLeftCol, topRightCol, botLeftCol, botRightCol,
           Vector3.back,
           paintCol );
    }

    /// <summary>
    /// Builds the face on the x+1 side, lit from the cell at x+1. Above (c), below (f), z+1 (d) and
    /// z-1 (e), plus the diagonals in that plane, give the corner shading.
    /// </summary>
    void AddWestFace( float x, float y, float z, int cube, ref CubeData data, float paintCol ) {
        bool mainOpaq;
        int mainSun, mainTorch, mainLava;
        GetMainLightData( 2, 1, 1, out mainOpaq, out mainSun, out mainTorch, out mainLava, 15, 0, 0 );

        bool cOpaq;
        int cSun, cTorch, cLava;
        GetSideLightData( 2, 2, 1, out cOpaq, out cSun, out cTorch, out cLava, mainSun, mainTorch, mainLava );
        float fc1 = cOpaq ? AO_FACTOR : 1f;

        bool dOpaq;
        int dSun, dTorch, dLava;
        GetSideLightData( 2, 1, 2, out dOpaq, out dSun, out dTorch, out dLava, mainSun, mainTorch, mainLava );
        float fd2 = dOpaq ? AO_FACTOR : 1f;

        bool eOpaq;
        int eSun, eTorch, eLava;
        GetSideLightData( 2, 1, 0, out eOpaq, out eSun, out eTorch, out eLava, mainSun, mainTorch, mainLava );
        float fe2 = eOpaq ? AO_FACTOR : 1f;

        bool fOpaq;
        int fSun, fTorch, fLava;
        GetSideLightData( 2, 0, 1, out fOpaq, out fSun, out fTorch, out fLava, mainSun, mainTorch, mainLava );
        float ff1 = fOpaq ? AO_FACTOR : 1f;

        bool jOpaq;
        int jSun, jTorch, jLava;
        GetSideLightData( 2, 2, 2, out jOpaq, out jSun, out jTorch, out jLava, mainSun, mainTorch, mainLava );
        bool fj = cOpaq && dOpaq;
        float fj1 = !cOpaq && !dOpaq && jOpaq ? AO_FACTOR : 1f;

        bool kOpaq;
        int kSun, kTorch, kLava;
        GetSideLightData( 2, 2, 0, out kOpaq, out kSun, out kTorch, out kLava, mainSun, mainTorch, mainLava );
        bool fk = cOpaq && eOpaq;
        float fk2 = !cOpaq && !eOpaq && kOpaq ? AO_FACTOR : 1f;

        bool lOpaq;
        int lSun, lTorch, lLava;
        GetSideLightData( 2, 0, 2, out lOpaq, out lSun, out lTorch, out lLava, mainSun, mainTorch, mainLava );
        bool gj = fOpaq && dOpaq;
        float gj1 = !fOpaq && !dOpaq && lOpaq ? AO_FACTOR : 1f;

        bool mOpaq;
        int mSun, mTorch, mLava;
        GetSideLightData( 2, 0, 0, out mOpaq, out mSun, out mTorch, out mLava, mainSun, mainTorch, mainLava );
        bool gk = fOpaq && eOpaq;
        float gk2 = !fOpaq && !eOpaq && mOpaq ? AO_FACTOR : 1f;

        Color32 topLeftCol = new Color32( (byte)( ( mainSun + cSun + eSun + ( fk ? mainSun : kSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + cTorch + eTorch + ( fk ? mainTorch : kTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + cLava + eLava + ( fk ? mainLava : kLava ) ) >> 2 ),
                                          (byte)( fc1 * fe2 * fk2 * 255f )
                                          );

        Color32 botLeftCol = new Color32( (byte)( ( mainSun + cSun + dSun + ( fj ? mainSun : jSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + cTorch + dTorch + ( fj ? mainTorch : jTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + cLava + dLava + ( fj ? mainLava : jLava ) ) >> 2 ),
                                          (byte)( fc1 * fd2 * fj1 * 255f )
                                          );

        Color32 topRightCol = new Color32( (byte)( ( mainSun + fSun + eSun + ( gk ? mainSun : mSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + fTorch + eTorch + ( gk ? mainTorch : mTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + fLava + eLava + ( gk ? mainLava : mLava ) ) >> 2 ),
                                          (byte)( ff1 * fe2 * gk2 * 255f )
                                          );

        Color32 botRightCol = new Color32( (byte)( ( mainSun + fSun + dSun + ( gj ? mainSun : lSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + fTorch + dTorch + ( gj ? mainTorch : lTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + fLava + dLava + ( gj ? mainLava : lLava ) ) >> 2 ),
                                          (byte)( ff1 * fd2 * gj1 * 255f )
                                          );

        // AddFace Params:
        // TopLeft, TopLeftUV
        // TopRight, TopRightUV
        // BottomLeft, BottomLeftUV
        // BottomRight, BottomRightUV
        // TopLeftColor, TopRightColor, BottomLeftColor, BottomRightColor,
        // Normal
        // Paint Value
        

        int texId = TerrainData.GetSideTexture( cube, data.mValue );
        Rect spriteRect = segmentUVCoord.GetSprite( texId );
        float uLeft = spriteRect.x / materialWidth;
        float uRight = ( spriteRect.x / materialWidth ) + ( spriteRect.width / materialWidth );
        float vUp = spriteRect.y / materialHeight;
        float vDown = ( spriteRect.y / materialHeight ) + ( spriteRect.height / materialHeight );

        // Vertices lie on the plane x + 1 and the normal is Vector3.right; each colour matches the
        // corner of the vertex in the same slot.
        AddFace(
            new Vector3( x + 1, y + 1, z ), new Vector2( uLeft, vUp ),
            new Vector3( x + 1, y, z ), new Vector2( uLeft, vDown ),
            new Vector3( x + 1, y + 1, z + 1 ), new Vector2( uRight, vUp ),
            new Vector3( x + 1, y, z + 1 ), new Vector2( uRight, vDown ),
            topLeftCol, topRightCol, botLeftCol, botRightCol,
            Vector3.right,
            paintCol
            );
    }

    /// <summary>
    /// Builds the face on the x-1 side from the cell at x-1, mirroring AddWestFace onto that plane.
    /// </summary>
    void AddEastFace( float x, float y, float z, int cube, ref CubeData data, float paintCol ) {
        bool mainOpaq;
        int mainSun, mainTorch, mainLava;
        GetMainLightData( 0, 1, 1, out mainOpaq, out mainSun, out mainTorch, out mainLava, 15, 0, 0 );

        bool cOpaq;
        int cSun, cTorch, cLava;
        GetSideLightData( 0, 2, 1, out cOpaq, out cSun, out cTorch, out cLava, mainSun, mainTorch, mainLava );
        float fc1 = cOpaq ? AO_FACTOR : 1f;

        bool dOpaq;
        int dSun, dTorch, dLava;
        GetSideLightData( 0, 1, 2, out dOpaq, out dSun, out dTorch, out dLava, mainSun, mainTorch, mainLava );
        float fd2 = dOpaq ? AO_FACTOR : 1f;

        bool eOpaq;
        int eSun, eTorch, eLava;
        GetSideLightData( 0, 1, 0, out eOpaq, out eSun, out eTorch, out eLava, mainSun, mainTorch, mainLava );
        float fe2 = eOpaq ? AO_FACTOR : 1f;

        bool fOpaq;
        int fSun, fTorch, fLava;
        GetSideLightData( 0, 0, 1, out fOpaq, out fSun, out fTorch, out fLava, mainSun, mainTorch, mainLava );
        float ff1 = fOpaq ? AO_FACTOR : 1f;

        bool jOpaq;
        int jSun, jTorch, jLava;
        GetSideLightData( 0, 2, 2, out jOpaq, out jSun, out jTorch, out jLava, mainSun, mainTorch, mainLava );
        bool fj = cOpaq && dOpaq;
        float fj1 = !cOpaq && !dOpaq && jOpaq ? AO_FACTOR : 1f;

        bool kOpaq;
        int kSun, kTorch, kLava;
        GetSideLightData( 0, 2, 0, out kOpaq, out kSun, out kTorch, out kLava, mainSun, mainTorch, mainLava );
        bool fk = cOpaq && eOpaq;
        float fk2 = !cOpaq && !eOpaq && kOpaq ? AO_FACTOR : 1f;

        bool lOpaq;
        int lSun, lTorch, lLava;
        GetSideLightData( 0, 0, 2, out lOpaq, out lSun, out lTorch, out lLava, mainSun, mainTorch, mainLava );
        bool gj = fOpaq && dOpaq;
        float gj1 = !fOpaq && !dOpaq && lOpaq ? AO_FACTOR : 1f;

        bool mOpaq;
        int mSun, mTorch, mLava;
        GetSideLightData( 0, 0, 0, out mOpaq, out mSun, out mTorch, out mLava, mainSun, mainTorch, mainLava );
        bool gk = fOpaq && eOpaq;
        float gk2 = !fOpaq && !eOpaq && mOpaq ? AO_FACTOR : 1f;

        Color32 topLeftCol = new Color32( (byte)( ( mainSun + cSun + eSun + ( fk ? mainSun : kSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + cTorch + eTorch + ( fk ? mainTorch : kTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + cLava + eLava + ( fk ? mainLava : kLava ) ) >> 2 ),
                                          (byte)( fc1 * fe2 * fk2 * 255f )
                                          );

        Color32 topRightCol = new Color32( (byte)( ( mainSun + cSun + dSun + ( fj ? mainSun : jSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + cTorch + dTorch + ( fj ? mainTorch : jTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + cLava + dLava + ( fj ? mainLava : jLava ) ) >> 2 ),
                                          (byte)( fc1 * fd2 * fj1 * 255f )
                                          );

        Color32 botLeftCol = new Color32( (byte)( ( mainSun + fSun + eSun + ( gk ? mainSun : mSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + fTorch + eTorch + ( gk ? mainTorch : mTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + fLava + eLava + ( gk ? mainLava : mLava ) ) >> 2 ),
                                          (byte)( ff1 * fe2 * gk2 * 255f )
                                          );

        Color32 botRightCol = new Color32( (byte)( ( mainSun + fSun + dSun + ( gj ? mainSun : lSun ) ) >> 2 ),
                                          (byte)( ( mainTorch + fTorch + dTorch + ( gj ? mainTorch : lTorch ) ) >> 2 ),
                                          (byte)( ( mainLava + fLava + dLava + ( gj ? mainLava : lLava ) ) >> 2 ),
                                          (byte)( ff1 * fd2 * gj1 * 255f )
                                          );

        // AddFace Params:
        // TopLeft, TopLeftUV
        // TopRight, TopRightUV
        // BottomLeft, BottomLeftUV
        // BottomRight, BottomRightUV
        // TopLeftColor, TopRightColor, BottomLeftColor, BottomRightColor,
        // Normal
        // Paint Value
        

        int texId = TerrainData.GetSideTexture( cube, data.mValue );
        Rect spriteRect = segmentUVCoord.GetSprite( texId );
        float uLeft = spriteRect.x / materialWidth;
        float uRight = ( spriteRect.x / materialWidth ) + ( spriteRect.width / materialWidth );
        float vUp = spriteRect.y / materialHeight;
        float vDown = ( spriteRect.y / materialHeight ) + ( spriteRect.height / materialHeight );

        // Vertices lie on the plane x and the normal is Vector3.left; the vertex order mirrors
        // AddWestFace so the face points the other way.
        AddFace(
            new Vector3( x, y + 1, z ), new Vector2( uLeft, vUp ),
            new Vector3( x, y + 1, z + 1 ), new Vector2( uRight, vUp ),
            new Vector3( x, y, z ), new Vector2( uLeft, vDown ),
            new Vector3( x, y, z + 1 ), new Vector2( uRight, vDown ),
            topLeftCol, topRightCol, botLeftCol, botRightCol,
            Vector3.left,
            paintCol
            );
    }

    //-------------------------------------------------------------------------
    //	AddFace - Add a cube face, with UVs, textureID and colors for the
    //	corners and normal
    //-------------------------------------------------------------------------
    public void AddFace( Vector3 topLeftPos, Vector2 topLeftTex,
                            Vector3 topRightPos, Vector2 topRightTex,
                            Vector3 botLeftPos, Vector2 botLeftTex,
                            Vector3 botRightPos, Vector2 botRightTex,
                           Color32 topLeftColor, Color32 topRightColor, Color32 botLeftColor, Color32 botRightColor,
                            Vector3 normal, float paintCol ) {
        // These checks only log; execution continues to the lines below either way.
        if ( targetLayerGroup == null ) {
            Debug.LogError( "writing to null layer group?" );
        }
        if ( targetLayerGroup.currentLayer == null ) {
            Debug.LogError( "layer is null?" );
        }
        if ( targetLayerGroup.currentLayer.verts == null ) {
            Debug.LogError( "verts is null!" );
        }
        // When the current layer already holds 64997 or more vertices, BumpLayer moves on and the
        // count is re-read, so the indices below start from the new layer's count.
        int vertexCount = targetLayerGroup.currentLayer.verts.Count;
        if ( vertexCount >= VERTEX_LIMIT ) {
            targetLayerGroup.BumpLayer();
            vertexCount = targetLayerGroup.currentLayer.verts.Count;
        }

        targetLayerGroup.currentLayer.verts.Add( topLeftPos );
        targetLayerGroup.currentLayer.verts.Add( topRightPos );
        targetLayerGroup.currentLayer.verts.Add( botLeftPos );
        targetLayerGroup.currentLayer.verts.Add( botRightPos );

        targetLayerGroup.currentLayer.uvs.Add( topLeftTex );
        targetLayerGroup.currentLayer.uvs.Add( topRightTex );
        targetLayerGroup.currentLayer.uvs.Add( botLeftTex );
        targetLayerGroup.currentLayer.uvs.Add( botRightTex );

        // Light levels 0..15 are scaled to 0..255 before storing. Alpha is left as it is because
        // it is already in the 0..255 range.
        TransformColorRange( ref topLeftColor );
        TransformColorRange( ref topRightColor );
        TransformColorRange( ref botLeftColor );
        TransformColorRange( ref botRightColor );

        targetLayerGroup.currentLayer.colours.Add( topLeftColor );
        targetLayerGroup.currentLayer.colours.Add( topRightColor );
        targetLayerGroup.currentLayer.colours.Add( botLeftColor );
        targetLayerGroup.currentLayer.colours.Add( botRightColor );

        targetLayerGroup.currentLayer.normals.Add( normal );
        targetLayerGroup.currentLayer.normals.Add( normal );
        targetLayerGroup.currentLayer.normals.Add( normal );
        targetLayerGroup.currentLayer.normals.Add( normal );

        // Two triangles per quad: (TL, BL, BR) and (BR, TR, TL). For example, with 8 vertices
        // already present the indices are 8, 10, 11, 11, 9, 8.
        targetLayerGroup.currentLayer.indices.Add( vertexCount );
        targetLayerGroup.currentLayer.indices.Add( vertexCount + 2 );
        targetLayerGroup.currentLayer.indices.Add( vertexCount + 3 );
        targetLayerGroup.currentLayer.indices.Add( vertexCount + 3 );
        targetLayerGroup.currentLayer.indices.Add( vertexCount + 1 );
        targetLayerGroup.currentLayer.indices.Add( vertexCount );

        // The paint value goes into uv2.x of all four vertices, so the whole face shares one paint
        // value.
        Vector2 uv2 = new Vector2( paintCol, 0 );
        targetLayerGroup.currentLayer.uv2s.Add( uv2 );
        targetLayerGroup.currentLayer.uv2s.Add( uv2 );
        targetLayerGroup.currentLayer.uv2s.Add( uv2 );
        targetLayerGroup.currentLayer.uv2s.Add( uv2 );
    }

    /// <summary>
    /// Packs three 4-bit values into 12 bits and scales them into 0..1. For example r=15, g=15,
    /// b=15 gives 4095, and 4095/4096 is just under 1.
    /// </summary>
    float packFloat( int r, int g, int b ) {
        int bytes = ( r << ( 4 * 2 ) ) + ( g << ( 4 * 1 ) ) + b;
        return bytes / 4096f;
    }

    /// <summary>
    /// 255 / 15 is integer division giving 17, so level 15 becomes 255 and level 14 becomes 238.
    /// Only levels 0..15 stay within a byte.
    /// </summary>
    void TransformColorRange( ref Color32 col ) {
        col.r = (byte)( col.r * ( 255 / 15 ) );
        col.g = (byte)( col.g * ( 255 / 15 ) );
        col.b = (byte)( col.b * ( 255 / 15 ) );
    }
    /// <summary>
    /// Registers a dynamic object for a design cube with the dynamic manager. It returns early when
    /// the design id was among the segment's existing dynamic customs at the start of
    /// RenderSegment; this method does not add to that list.
    /// </summary>
    public void AddObjectFromDesign( int x, int y, int z, CustomObjectDesign design, byte flags, Segment segment ) {
        // verify that we haven't already added this design ( derp )
        if ( mNewDynamicDesignList.Contains( design.mId ) ) {
            return;
        }

        // Segment base plus the local offset gives world coordinates; long is used to match the
        // segment base fields.
        long wx = segment.baseX + x, wy = segment.baseY + y, wz = segment.baseZ + z;

        CustomObjectManager.instance.mDynamicManager.AddObjectFromDesign( wx, wy, wz, design, flags, segment );        
    }
}
