using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Ionic.Zip;

// instance objects reference zip files to get cached and archived data

public class ZipArchive
{
	private readonly object mLockObject;
	private Int32 mnSegmentCount;
	public Boolean mbCompressing;
	public Boolean mbUnused;

	public ZipFile mZip;	// pull bytes out of this archive for normal operation
	public String mPathname;	// where is it on disk?

	public Boolean mbHasCache;
	private String cachePathname;	// where do we put cached bytes? (or where are they waiting to compress?)
	public static String CACHE_ADDITION = ".cache";

	// ****  CONSTRUCTURS *******************************************************************************************

	public ZipArchive( String pathname )
	{
		mPathname = pathname;
		cachePathname = pathname + CACHE_ADDITION;

		mLockObject = new object();

		mbUnused = false;

		// This picks up a cache folder left on disk from an earlier run.
		CheckCache();
	}

	private void IncreaseSegmentCount()
	{
		mnSegmentCount++;
		// A registered segment clears the unused flag again.
		mbUnused = false;	// this can't be unused if we increased the count
	}

	private void DecreaseSegmentCount()
	{
		mnSegmentCount--;
		// Only the transition to exactly zero marks the archive unused and wakes the manager
		// thread.
		if( mnSegmentCount == 0 )
		{
			mbUnused = true;
			// we have to evaluate, because decreased ref count may make us get compressed
			SegmentManagerThread.instance.KickThread();
		}
	}
	

	public void OpenZip()
	{
		Monitor.Enter( mLockObject );

		try
		{
			mZip = new ZipFile( mPathname );
		}
		catch( ZipException e )
		{
			Debug.LogError( "Failed to open zip: " + e.Message );
			File.Delete( mPathname );	// hmm, will this crash the game?
			try
			{
				mZip = new ZipFile( mPathname ); // try again
			}
			catch( ZipException ez )
			{
				throw new AssertException( "Failed to open zip archive. Can't continue", ez );
			}
		}
		finally
		{
			Monitor.Exit( mLockObject );
		}
	}

	public void CloseZip()
	{
		Monitor.Enter( mLockObject );
		try
		{
			if( mZip != null )
			{
				mZip.Dispose();
				mZip = null;
			}
		}
		finally
		{
			Monitor.Exit( mLockObject );
		}
	}

	public void Recreate()
	{
		Monitor.Enter( mLockObject );
		try
		{
			if( mZip == null )
				throw new Exception( "Can't recreate unopened zip!" );

			mZip.Dispose();

			mZip = new ZipFile( mPathname );
		}
		finally
		{
			Monitor.Exit( mLockObject );
		}
	}
	
	

	// ****  PUBLIC METHODS *******************************************************************************************
	public void RegisterSegment( Segment s )
	{
		Monitor.Enter( mLockObject );
		try
		{
			IncreaseSegmentCount();
		}
		finally
		{
			Monitor.Exit( mLockObject );
		}
	}
	
	public void DropSegment( Segment s )
	{
		Monitor.Enter( mLockObject );
		try
		{
			DecreaseSegmentCount();
		}
		finally
		{
			Monitor.Exit( mLockObject );
		}
	}
	
	
	public void Dispose()
	{
		Monitor.Enter( mLockObject );

		try
		{
			if( mZip != null )
			{
				mZip.Dispose();
				mZip = null;
			}
		}
		finally
		{
			Monitor.Exit( mLockObject );
		}
	}
	

	public void CheckCache()
	{
		mbHasCache = Directory.Exists( cachePathname );
	}
	
	public void CreateCache()
	{
		if( !Directory.Exists( cachePathname ) )
		{
			Directory.CreateDirectory( cachePathname );
		}
		
		mbHasCache = true;
	}
	
	public Boolean Exists( string filename )
	{
		// The cache folder is checked before the archive, so a cached copy takes precedence over
		// the archived entry.
		if( mbHasCache )
		{
			// The cache folder is the archive path plus CACHE_ADDITION, e.g. "world.zip" gives
			// "world.zip.cache/" followed by the file name.
			String path = cachePathname + Path.DirectorySeparatorChar + filename;
			
			if( File.Exists( path ) )
				return true;
		}
		
		if( mZip != null )
		{
			ZipEntry entry = mZip[ filename ];
			
			if( entry != null )
				return true;
		}
			
		return false;
	}
	
	public FileStream GetCacheStream( String filename )
	{
		if( !mbHasCache )
		{
			CreateCache();
			// One unit of compression work is counted per newly created cache folder;
			// CompressCache takes it back.
			HUDManager.mnCompressWorkRemaining++;
		}
		
		String path = cachePathname + Path.DirectorySeparatorChar + filename;
		return File.Create( path );
	}

	// *********   THREAD METHODS *********

	public Boolean LoadSegmentIntoMemory( String filename, MemoryStream memStream, byte[] diskBuffer )
	{
		if( mbHasCache )
		{
			String path = cachePathname + Path.DirectorySeparatorChar + filename;
			
			if( File.Exists( path ) )
			{
				FileStream f = File.OpenRead( path );

				if( f.Length > memStream.Length )
					throw new Exception( "Segment file too big for buffer!" );

				int count = f.Read( diskBuffer, 0, diskBuffer.Length );

				if( count == 0 )
					Debug.Log( "Warning, read 0 bytes from " + path );
					
				f.Close();

				memStream.Seek( 0, SeekOrigin.Begin );

				return true;
			}
		}

		
		if( mZip == null )
			return false;
			
		ZipEntry entry = mZip[ filename ];
		
		if( entry == null )
		{
			Debug.LogWarning( "Warning, could not find " + filename + " in zip " + mZip.Name );
			return false;
		}
		
		// The check is against Length, not Capacity, so the caller must size the stream
		// beforehand.
		if( entry.UncompressedSize > memStream.Length )
			throw new Exception( "Segment file too big for buffer!" );

		memStream.Seek( 0, SeekOrigin.Begin );
		entry.Extract( memStream );
		// Extract leaves the position at the end of the data; rewinding lets the caller read from
		// the start.
		memStream.Seek( 0, SeekOrigin.Begin );

		return true;
	}
	
	public void CompressCache()
	{
		if( mbHasCache == false )
		{
			// not a bad check. What if another thread is adding to our cache right now, it could have a reference since compression not started
			// the add would run before the lock, collect a reference, then do the lock which would then fail above and we would have an archive that
			// has a reference but might also hav a segment to collect
			if( mnSegmentCount == 0 )
			{
				mbUnused = true;
				SegmentManagerThread.instance.KickThread();
			}
			
			return;
		}

		mbCompressing = true;

		Monitor.Enter( mLockObject );

		try
		{
			System.Diagnostics.Stopwatch mTimer = new System.Diagnostics.Stopwatch();
			mTimer.Start();

			// Returning here still runs the finally block, which releases the lock and clears
			// mbCompressing, but no timing or count is recorded.
			if( !Directory.Exists( cachePathname ) ) // this dir is destroyed after a successful compression (not an IO exception)
			{
				mbHasCache = false;
				return;
			}
			
			
			// The open handle is released before the archive is rewritten, and reopened below only
			// if it had been open, so the instance keeps its open or closed state.
			Boolean bZipWasOpen = false;
			if( mZip != null )	// should not happy under normal running, but can happen if Trail rebuild happens on an idle script
			{
				mZip.Dispose();
				mZip = null;
				bZipWasOpen = true;
			}

			ZipFile zip = new ZipFile( mPathname );

			string[] files = Directory.GetFiles( cachePathname );

			foreach( string filename in files )
			{
				FileInfo info = new FileInfo( filename );
				// UpdateFile adds each cached file, or replaces an archive entry of the same name,
				// so recompressed segments overwrite their older copies.
				zip.UpdateFile( filename, "." );
			}

			try
			{
				zip.Save();
				
				// then delete the cache	this fails if another process has a file opened (AV? Windows indexer?), and the directory retains those unreleased files
				// all subsequent attempts will fail to delete since the file still exists on the disk (unreleased)
				foreach( string s in files )
				{
					File.Delete( s );
				}

				Directory.Delete( cachePathname );
				mbHasCache = false;
			}
			catch( IOException e )
			{
				UnityEngine.Debug.LogWarning( "IO Exception during Compress Cache, is there another process accessing the zip files, like an AV?" );
				UnityEngine.Debug.LogWarning( "Exception message: " + e.Message );
			}

			zip.Dispose();

			if( bZipWasOpen )
				mZip = new ZipFile( mPathname );

			// Elapsed milliseconds are truncated to an int.
			HUDManager.mnLastCompressTime = (int)mTimer.Elapsed.TotalMilliseconds;
			HUDManager.mnArchiveCompressedCount++;
			
		}
		finally
		{
			Monitor.Exit( mLockObject );
			mbCompressing = false;
		}

		
		if( mnSegmentCount == 0 )
		{
			mbUnused = true;
			// we have to evaluate, because decreased ref count may make us get compressed
			SegmentManagerThread.instance.KickThread();
		}


		// The guard keeps the counter from going below zero.
		if( HUDManager.mnCompressWorkRemaining > 0 )
		{
			HUDManager.mnCompressWorkRemaining--;
		}
	}
}
