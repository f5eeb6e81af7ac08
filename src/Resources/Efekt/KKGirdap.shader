// Blank placeholder of the vortex shader (the engine stand-in draws nothing).
