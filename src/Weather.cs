/*
 * Simulates a fixed pool of six cloud slots; a slot counts as free while its radius is 0. Update
 * drifts each live cloud with the wind and its own random shift, jitters its size and spin, and
 * frees it once it crosses the map's far X edge. When at least three slots are free, Update
 * refills all of them around one shared start point west of the map. GetClouds reads one slot for
 * drawing. The array starts zeroed, so the first Update spawns all six clouds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Labyrinth
{
    public class Weather
    {
        /// <summary>
        /// State of one cloud slot. shift is its own per-update drift, added on top of the wind.
        /// </summary>
        struct CloudData
        {
            public Vector3 center;
            public Vector3 shift;
            public float radius;
            public float angle;
            public Model cloudModel;
        }

        const int NUMCLOUDS = 6;

        CloudData[] clouds;
        Model[] cloudModel;
        Random rand;

        int weatherHeight;
        int mapsize;

        public Weather(int mpsize, ContentManager content, int shadowheight)
        {
            clouds = new CloudData[NUMCLOUDS];
            rand = new Random();
            mapsize = mpsize;
            // Clouds spawn between 5 and 4 units below shadowheight, since a random 0 to 1 is
            // added on spawn.
            weatherHeight = shadowheight - 5;

            cloudModel = new Model[3];
            cloudModel[0]=content.Load<Model>("models/cloud1");
            cloudModel[1] = content.Load<Model>("models/cloud2");
            cloudModel[2] = content.Load<Model>("models/cloud3");
        }

        public void Update(GameTime gameTime, ref Vector3 windDir, float windSpeed)
        {
            int freeSlots=0;
            for (int i = 0; i < NUMCLOUDS; i++)
            {
                // Only the positive-X edge frees a slot here, measured from the cloud's far side
                // (centre plus radius).
                if (clouds[i].center.X + clouds[i].radius > mapsize)
                {
                    clouds[i].radius = 0;
                    freeSlots++;
                    continue;
                }

                if (clouds[i].radius == 0) 
                {
                    freeSlots++;
                    continue;
                }
                
                // Wind adds a quarter of windSpeed along windDir each update.
                clouds[i].center.X += (clouds[i].shift.X + windDir.X * windSpeed /4);
                clouds[i].center.Z += (clouds[i].shift.Z + windDir.Z * windSpeed /4);
                // The radius jitters by up to plus or minus windSpeed/16 per update, so it can
                // shrink towards zero over time; it stops at zero, which frees the slot.
                clouds[i].radius = Math.Max(0, clouds[i].radius + ((float)rand.NextDouble() - 0.5f) * (windSpeed/8));
                // The spin step depends only on the wind. With windDir (1, 0, 0) Atan2 is 0 and
                // the cloud does not rotate; with (0, 0, -1) it turns by PI/2 times windSpeed/16
                // each update.
                clouds[i].angle += (float)Math.Atan2(-windDir.Z, windDir.X) * (windSpeed/16);

                clouds[i].shift.X += ((float)rand.NextDouble() - 0.5f) * (windSpeed / 16);
                clouds[i].shift.Z += ((float)rand.NextDouble() - 0.5f) * (windSpeed / 16);
            }

            if (freeSlots >= 3)
            {
                // All refills share one point: X is between -60 and 0, and Z is between -100 and
                // mapsize - 1. Each new cloud is placed one radius (20 to 40) away from it in a
                // random direction, so a batch arrives as a loose cluster.
                Vector2 startpos = new Vector2((float)(-rand.NextDouble() * 60), rand.Next(mapsize + 100) - 100);
                for (int i = 0; i < NUMCLOUDS; i++)
                {
                    if (clouds[i].radius == 0)
                    {
                        clouds[i].radius = (float)rand.NextDouble() * 20 + 20;
                        double a = rand.NextDouble() * ((float)Math.PI * 2);
                        clouds[i].angle = (float)a;
                        clouds[i].center.X = startpos.X + (float)Math.Cos(a) * clouds[i].radius;
                        clouds[i].center.Z = startpos.Y + (float)Math.Sin(a) * clouds[i].radius;
                        clouds[i].center.Y = weatherHeight + (float)rand.NextDouble();
                        clouds[i].shift.X = (float)(rand.NextDouble()-0.5)*windSpeed/2;
                        clouds[i].shift.Z = (float)(rand.NextDouble() - 0.5)*windSpeed/2;
                        // Slots 0 and 1 use cloud1, slots 2 and 3 use cloud2, and slots 4 and 5
                        // use cloud3.
                        clouds[i].cloudModel = cloudModel[i/2];
                    }
                }
            }
        }

        public int GetNumClouds()
        {
            return NUMCLOUDS;
        }

        /// <summary>
        /// Fills the out values and returns true only for a live slot. A free slot or an id at or
        /// beyond the array length yields zeros, a null model and false.
        /// </summary>
        public bool GetClouds(int cloudID, out Vector3 center, out float radius, out float angle, out Model model)
        {
            if (clouds!=null && cloudID<clouds.Length && clouds[cloudID].radius != 0)
            {
                center=clouds[cloudID].center;
                radius=clouds[cloudID].radius;
                angle=clouds[cloudID].angle;
                model=clouds[cloudID].cloudModel;
                return true;
            }
            center = Vector3.Zero;
            radius = 0;
            angle = 0;
            model=null;
            return false;
        }
    }
}
