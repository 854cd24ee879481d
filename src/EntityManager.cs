/*
 * Turns cube block types into segment entity kinds, builds those entities, and tears them down.
 * CreateSegmentEntityFromCube maps a block through GetEntityTypeFromBlock, then calls
 * CreateSegmentEntity, which constructs the subclass, gives it an id and adds it to its segment.
 * DeleteEntity flags the entity, runs its OnDelete hook, releases its spawned object and removes
 * it from the segment. UnityUpdate drains a thread-safe queue and clears the segment reference of
 * each queued entity that is flagged for deletion.
 */
using UnityEngine;

public class EntityManager
{
    /// <summary>
    /// The constructor sets this, so it points at the most recently constructed manager.
    /// </summary>
    public static EntityManager instance;

	/// <summary>
	/// Local id counter. It starts at 0 and rises by one for each entity created without a network
	/// id.
	/// </summary>
	int mnNextId;

    ConcurrentQueue<SegmentEntity> mDeletionQueue;

    public EntityManager()
    {
        EntityManager.instance = this;
		mnNextId = 0;
        mDeletionQueue = new ConcurrentQueue<SegmentEntity>();
    }

    /// <summary>
    /// A custom design that has an entity decides the kind first. Any other block, including a
    /// custom one whose design has no entity, falls through to the switch on its raw value. The
    /// result is Num when there is no entity.
    /// </summary>
    public static eSegmentEntity GetEntityTypeFromBlock(ushort block)
    {
        if (CubeHelper.IsCustom(block))
        {
            CustomObjectDesign design = CustomObjectManager.instance.GetDesignFromCube(block);
            if (design != null && design.mbHasEntity)
                return design.GetEntityType();
        }

        switch (block)
        {
            case (ushort)eCubeTypes.Sign:
                return eSegmentEntity.Sign;

            case (ushort)eCubeTypes.ConfigurableLight:
                return eSegmentEntity.ConfigurableLight;

            case (ushort)eCubeTypes.LaserEmitter:
                return eSegmentEntity.LaserEmitter;

            case (ushort)eCubeTypes.LaserAndGate:
                return eSegmentEntity.LaserAndGate;

            case (ushort)eCubeTypes.LaserOrGate:
                return eSegmentEntity.LaserOrGate;

            case (ushort)eCubeTypes.LaserNotGate:
                return eSegmentEntity.LaserNotGate;

            case (ushort)eCubeTypes.LaserPressurePad:
                return eSegmentEntity.LaserPressurePad;

            case (ushort)eCubeTypes.LaserSplitter:
                return eSegmentEntity.LaserSplitter;

            case (ushort)eCubeTypes.LaserMirror:
                return eSegmentEntity.LaserMirror;

            case (ushort)eCubeTypes.LaserReceptor:
                return eSegmentEntity.LaserReceptor;

            case (ushort)eCubeTypes.CentralPowerHub:
                return eSegmentEntity.CentralPowerHub;

            case (ushort)eCubeTypes.OreExtractor:
                return eSegmentEntity.OreExtractor;

            case (ushort)eCubeTypes.PowerStorageBlock:
                return eSegmentEntity.PowerStorageBlock;

            case (ushort)eCubeTypes.StorageHopper:
                return eSegmentEntity.StorageHopper;

            case (ushort)eCubeTypes.LaserPowerTransmitter:
                return eSegmentEntity.LaserPowerTransmitter;

            case (ushort)eCubeTypes.BFL9000:
                return eSegmentEntity.BFL9000;

            case (ushort)eCubeTypes.PyrothermicGenerator:
                return eSegmentEntity.PyrothermicGenerator;

            case (ushort)eCubeTypes.SolarPanel:
                return eSegmentEntity.SolarPanel;

            case (ushort)eCubeTypes.AIMover:
                return eSegmentEntity.AIMover;

            case (ushort)eCubeTypes.MatterMover:
                return eSegmentEntity.MatterMover;

            case (ushort)eCubeTypes.ManufacturingPlant:
                return eSegmentEntity.ManufacturingPlant;

            case (ushort)eCubeTypes.ManufacturingPlantModule:
                return eSegmentEntity.ManufacturingPlantModule;

            case (ushort)eCubeTypes.OreSmelter:
                return eSegmentEntity.OreSmelter;

            default:
                return eSegmentEntity.Num;
        }        
    }

    /// <summary>
    /// Door and DoodadFactory count as slot based here even though GetEntityTypeFromBlock never
    /// returns them. Workshop and InjectionEntity fall to the default and return false.
    /// </summary>
    public static bool IsEntitySlotBased(eSegmentEntity type)
    {
        switch (type)
        {
            case eSegmentEntity.Sign:
            case eSegmentEntity.Door:
            case eSegmentEntity.DoodadFactory:
            case eSegmentEntity.LaserEmitter:
            case eSegmentEntity.LaserAndGate:
            case eSegmentEntity.LaserOrGate:
            case eSegmentEntity.LaserNotGate:
            case eSegmentEntity.LaserPressurePad:
            case eSegmentEntity.LaserSplitter:
            case eSegmentEntity.LaserMirror:
            case eSegmentEntity.LaserReceptor:
            case eSegmentEntity.ConfigurableLight:
            case eSegmentEntity.CentralPowerHub:
            case eSegmentEntity.OreSmelter:
            case eSegmentEntity.OreExtractor:
            case eSegmentEntity.PowerStorageBlock:
            case eSegmentEntity.StorageHopper:
            case eSegmentEntity.LaserPowerTransmitter:
            case eSegmentEntity.BFL9000:
            case eSegmentEntity.PyrothermicGenerator:
            case eSegmentEntity.SolarPanel:
            case eSegmentEntity.AIMover:
            case eSegmentEntity.MatterMover:
            case eSegmentEntity.ManufacturingPlant:
            case eSegmentEntity.ManufacturingPlantModule:
                return true;
            default:
                return false;
        }
    }

    // MAIN THREAD
    public void CleanUpEntity(SegmentEntity entity)
    {
        // Unlike DeleteEntity, this leaves mbDelete and the entity's segment membership untouched.
        // It only runs the CleanUp hook and releases the spawned object.
        entity.CleanUp();
        if (entity.mWrapper != null)
        {
            SpawnableObjectManagerScript.instance.ClearObject(entity.mWrapper);
            entity.mWrapper = null;
        }
    }

    // MAIN THREAD
    public void DeleteEntity(SegmentEntity entity)
    {
        // The flag is set before OnDelete runs, and UnityUpdate's queue drain only handles
        // entities that carry it.
        entity.mbDelete = true;
        entity.OnDelete();
        if (entity.mWrapper != null)
        {
            SpawnableObjectManagerScript.instance.ClearObject(entity.mWrapper);
            entity.mWrapper = null;
        }
        // The entity leaves its segment only after its spawned object has been released.
        entity.mSegment.RemoveEntity(entity);
    }

	public SegmentEntity CreateSegmentEntityFromCube(Segment segment, long x, long y, long z, ushort cubeType, byte flags, ushort lValue, bool loadedFromDisk, bool fromNetwork)
	{
		// A client builds entities only from network data, while the server builds them from local
		// cubes too.
		if(!WorldScript.instance.mbIsServer && !fromNetwork)
		{
			return null;
		}
		
		eSegmentEntity type = GetEntityTypeFromBlock(cubeType);
		
		if(type == eSegmentEntity.Num)
			return null;
		
		// The network id of 0 is only used when fromNetwork is true, and in that case the entity
		// ends up with mnID 0.
		SegmentEntity entity = CreateSegmentEntity(segment, type, x, y, z, flags, lValue, loadedFromDisk, fromNetwork, 0);
		
		return entity;
    }

	// ANY THREAD
    public SegmentEntity CreateSegmentEntity(Segment segment, eSegmentEntity type, long x, long y, long z, byte flags, ushort lValue, bool loadFromDisk, bool fromNetwork, int networkId)
    {
		SegmentEntity entity = null;
		// A type with no case here, such as Door or Num, leaves entity null. The method then
		// returns null without using up an id or touching the segment.
		switch(type)
		{
		case eSegmentEntity.Workshop:
			// Workshops made this way get size 0 and 0 as their last argument, whereas
			// CreateWorkshop passes the requested size and 4.
			entity = new Workshop(segment, x, y, z, 0, 0);
			CustomObjectManager.instance.mWorkshopManager.RegisterWorkshop((Workshop)entity);
			break;
		case eSegmentEntity.InjectionEntity:
			entity = new InjectionEntity(segment, x, y, z);
			break;
		case eSegmentEntity.DoodadFactory:
			entity = new DoodadFactory(segment, x, y, z);
			break;
		case eSegmentEntity.LaserEmitter:
			entity = new LaserEmitterEntity(segment, x, y, z, flags);
			break;
		case eSegmentEntity.LaserAndGate:
			entity = new LaserAndGateEntity(segment, x, y, z, flags);
			break;
		case eSegmentEntity.LaserOrGate:
			entity = new LaserOrGateEntity(segment, x, y, z, flags);
			break;
		case eSegmentEntity.LaserNotGate:
			entity = new LaserNotGateEntity(segment, x, y, z, flags);
			break;
		case eSegmentEntity.LaserPressurePad:
			entity = new LaserPressurePadEntity(segment, x, y, z, flags);
			break;
		case eSegmentEntity.LaserSplitter:
			entity = new LaserSplitterEntity(segment, x, y, z, flags);
			break;
		case eSegmentEntity.LaserMirror:
			entity = new LaserMirrorEntity(segment, x, y, z, flags);
			break;
		case eSegmentEntity.LaserReceptor:
			entity = new LaserReceptorEntity(segment, x, y, z, flags);
			break;
		case eSegmentEntity.Sign:
			entity = new Sign(segment, x, y, z, flags);
			break;			
		case eSegmentEntity.ConfigurableLight:
			entity = new ConfigurableLight(segment, x, y, z, flags, lValue);
			break;

		case eSegmentEntity.CentralPowerHub:
			entity = new CentralPowerHub(segment, x, y, z, flags, lValue);
			break;
		case eSegmentEntity.OreExtractor:
			entity = new OreExtractor(segment, x, y, z, flags, lValue);
			break;
		case eSegmentEntity.PowerStorageBlock:
			entity = new PowerStorageBlock(segment, x, y, z, flags, lValue);
			break;
		case eSegmentEntity.StorageHopper:
			entity = new StorageHopper(segment, x, y, z, flags, lValue);
			break;
		case eSegmentEntity.LaserPowerTransmitter:
			entity = new LaserPowerTransmitter(segment, x, y, z, flags, lValue);
			break;
		case eSegmentEntity.BFL9000:
			entity = new BFL9000(segment, x, y, z, flags, lValue);
			break;
		case eSegmentEntity.PyrothermicGenerator:
			entity = new PyrothermicGenerator(segment, x, y, z, flags, lValue);
			break;
		case eSegmentEntity.SolarPanel:
			entity = new SolarPanel(segment, x, y, z, flags, lValue);
			break;

		case eSegmentEntity.AIMover:
			entity = new AIMover(segment, x, y, z, flags, lValue);
			break;

        case eSegmentEntity.MatterMover:
            entity = new MatterMover(segment, x, y, z, flags, lValue);
            break;

		case eSegmentEntity.ManufacturingPlant:
			entity = new ManufacturingPlant(segment, x, y, z, flags, lValue, loadFromDisk);
			break;
		case eSegmentEntity.ManufacturingPlantModule:
			entity = new ManufacturingPlantModule(segment, x, y, z, flags, lValue, loadFromDisk);
			break;
		case eSegmentEntity.OreSmelter:
			entity = new OreSmelter(segment, x, y, z, flags, lValue);
			break;
		}
		if(entity != null)
		{
			// Network entities keep the server's id, so the local counter does not move for them.
			if(fromNetwork)
			{
				entity.mnID = networkId;
			}
			else
			{
				entity.mnID = mnNextId++;
			}
			// The second argument is true for newly placed entities and false for ones loaded from
			// disk.
			segment.AddEntity(entity, !loadFromDisk);
            // This counter goes up for every entity created, whether or not it was loaded from
            // disk.
            HUDManager.mnDiskEntitiesLoaded++;
		}
		return entity;
    }

    // MAIN THREAD
    public void CreateWorkshop(WorldFrustrum frustrum, long lnX, long lnY, long lnZ, int lnWorkshopSize, byte direction)
    {
		Segment segment = frustrum.GetSegment(lnX, lnY, lnZ);
		// Unlike CreateSegmentEntity, this path gives the workshop no mnID and leaves the HUD
		// counter alone.
		Workshop workshop = new Workshop(segment, lnX, lnY, lnZ, lnWorkshopSize, 4);
		segment.AddEntity(workshop, true);
		CustomObjectManager.instance.mWorkshopManager.RegisterWorkshop(workshop);
    }
    public void UnityUpdate()
    {
        if (mDeletionQueue.Count > 0)
        {
            while (mDeletionQueue.Count > 0)
            {
                SegmentEntity entity;
                // If another thread empties the queue between the Count check and the dequeue, the
                // drain stops here.
                if (!mDeletionQueue.TryDequeue(out entity))
                    break;

                // An entity whose mbDelete has been cleared is simply dropped from the queue and
                // left unchanged.
                if (!entity.mbDelete)
                    continue;
                entity.mSegment = null;
            }
        }
    }
}
