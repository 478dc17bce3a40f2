/*
 * Runs a stack of named Pace scripts and a list of drawables that are drawn after the main draw
 * pass. LoadAll reads paces from text files and registers them by name, and Push puts one on the
 * stack by name. Update advances only the top pace, pops it when its Update returns false, and
 * fires the static empty-stack callback once the stack is empty. Drawables are added and removed
 * through queues that Update applies, so changes take effect there rather than when they are
 * requested.
 */
using System.Collections.Generic;
using System.IO;
using DeRail_2D;
using DeRail_2D.Components;
using DeRail_2D.Components.Physics;
using DeRail_2D.Components.Sound;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sprites;
using SoundEffectInstance = Microsoft.Xna.Framework.Audio.SoundEffectInstance;
using DALVEVIK.Interfaces;
using DALVEVIK.Enemies;

namespace DALVEVIK.Pacing
{
    public class PaceMaker : SystemComponent
    {
        #region singleton

        /// <summary>
        /// Created on first access of Instance. The protected constructor registers the instance as
        /// a post-draw component with DeRailGame, which is how DrawLogic gets called.
        /// </summary>
        private static PaceMaker instance;

        public static PaceMaker Instance
        {
            get
            {
                if (instance == null)
                    instance = new PaceMaker();
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Pace objects keyed by Pace.Name. Push reuses these same objects, so pushing a name
        /// resets the stored Pace rather than creating a copy.
        /// </summary>
        private Dictionary<string, Pace> Paces = new Dictionary<string, Pace>();
        /// <summary>
        /// The capacity of 10 is only a starting size; the Stack grows as needed.
        /// </summary>
        private Stack<Pace> PaceStack = new Stack<Pace>(10);
        /// <summary>
        /// Static so it can be set before Instance exists. It is invoked only when Update pops the
        /// last pace, not by Pop.
        /// </summary>
        private static EmptyStack onEmptyStack;

        private List<IDraw> DrawList = new List<IDraw>();
        /// <summary>
        /// Pending changes to DrawList, merged at the end of Update with adds before removes. A
        /// drawable added and removed in the same frame therefore ends up not drawn.
        /// </summary>
        private List<IDraw> DrawInQueue = new List<IDraw>();
        private List<IDraw> DrawOutQueue = new List<IDraw>();

        protected PaceMaker()
        {
            DeRailGame.Instance.AddPostDrawComponent(this);
        }

        public static void OnEmptyStack(EmptyStack emptyStackDelegate)
        {
            onEmptyStack = emptyStackDelegate;
        }

        public void Update(float dt)
        {
            if (PaceStack.Count == 0)
                return;
            // While 60 or more enemies are alive, the current pace is held and does not advance
            // until the count drops. The draw queues below are still processed.
            if (EnemyCounter.NumLiveEnemies < 60)
            {
                // A pace reports completion by returning false. It is then popped, and the pace
                // beneath it resumes on the next Update.
                if (!PaceStack.Peek().Update(dt))
                {
                    PaceStack.Pop();
                    if (PaceStack.Count == 0)
                    {
                        if (onEmptyStack != null)
                            onEmptyStack();
                    }
                }
            }

            if (DrawInQueue.Count > 0)
            {
                DrawList.AddRange(DrawInQueue.ToArray());
                DrawInQueue.Clear();
            }

            if (DrawOutQueue.Count > 0)
            {
                foreach (var drawable in DrawOutQueue)
                {
                    DrawList.Remove(drawable);
                }
                DrawOutQueue.Clear();
            }
        }

        /// <summary>
        /// Resets the stored Pace before pushing it. Pushing the same name twice puts the same
        /// object on the stack twice, sharing one state.
        /// </summary>
        public bool Push(string paceName)
        {
            if (Paces.ContainsKey(paceName))
            {
                Paces[paceName].Reset();
                PaceStack.Push(Paces[paceName]);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the pop in Update, this does not call the empty-stack callback.
        /// </summary>
        public void Pop()
        {
            if (PaceStack.Count == 0)
                return;
            PaceStack.Pop();
        }

        public Pace Current
        {
            get
            {
                if (PaceStack.Count == 0)
                    return null;
                else
                    return PaceStack.Peek();
            }
        }

        /// <summary>
        /// The first pace with a given name wins; later ones with that name are rejected and return
        /// false.
        /// </summary>
        public bool AddPace(Pace pace)
        {
            if (Paces.ContainsKey(pace.Name))
                return false;
            Paces.Add(pace.Name, pace);
            return true;
        }

        public static void AddToDraw(IDraw drawable)
        {
            Instance.DrawInQueue.Add(drawable);
        }
        public static void RemoveFromDraw(IDraw drawable)
        {
            Instance.DrawOutQueue.Add(drawable);
        }
        /// <summary>
        /// Clears the list at once, but additions still waiting in DrawInQueue survive and are
        /// added on the next Update.
        /// </summary>
        public void RemoveAllFromDraw()
        {
            DrawList.Clear();
        }
        public int StackHeight
        {
            get
            {
                return this.PaceStack.Count;
            }
        }



        /// <summary>
        /// Each *.txt file in Content/Maps/Pacing becomes a Pace named after the file without its
        /// extension, so wave1.txt gives "wave1". A file that fails to open or parse is skipped,
        /// and the finally block closes its stream either way. Duplicate names are dropped by
        /// AddPace. Returns false only when the folder is missing.
        /// </summary>
        public bool LoadAll()
        {
            if (!Directory.Exists(@"Content/Maps/Pacing"))
                return false;

            string[] allfiles = Directory.GetFiles(@"Content/Maps/Pacing", "*.txt");
            Stream stream;
            foreach (string file in allfiles)
            {
                stream = null;
                try
                {
                    stream = File.OpenRead(file);
                    Pace newpace = new Pace(Path.GetFileNameWithoutExtension(file), stream);
                    AddPace(newpace);
                }
                catch (System.Exception)
                {
                    continue;
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }
            return true;
        }

        protected override void DrawLogic(float deltaTime, bool guide, bool paused)
        {
            foreach (var drawable in DrawList)
            {
                drawable.Draw(deltaTime);
            }
        }
    }
}
